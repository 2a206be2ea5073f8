/*
 * Draws a black beam from this object to a target unit's head and drains that unit's health every
 * frame. The owning unit me chooses the target. The loop stops the object's drift after 0.3 s,
 * then every 2 s adopts me's current living target. The drain is a tenth of max health per second,
 * or half of max once the target has shown infinite health. When the target reaches zero while the
 * curtains are open, me's right melee weapon fires its swing event once per target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;
using Landfall.TABS.GameMode;

namespace OBNETO
{
    public class InfiniteParticle : MonoBehaviour
    {
        public LineRenderer LineRenderer;

        public Unit Target;

        public Unit me;

        public bool alreadydead;

        private void Awake()
        {
            this.LineRenderer = base.gameObject.AddComponent<LineRenderer>();
            this.LineRenderer.material = new Material(Shader.Find("Sprites/Default"));
            for (int i = 0; i < this.LineRenderer.materials.Length; i++)
            {
                this.LineRenderer.materials[i] = GarySetups.Fastmat(Color.black, false);
            }
            this.LineRenderer.startColor = Color.black;
            this.LineRenderer.endColor = Color.black;
            // The beam tapers from nothing at this object to 0.8 wide at the target's head.
            this.LineRenderer.startWidth = 0f;
            this.LineRenderer.endWidth = 0.8f;
            this.LineRenderer.positionCount = 2;
        }

        /// <summary>
        /// The target is only set once StartShoot runs as a coroutine; it starts loop and ends one
        /// frame later.
        /// </summary>
        public IEnumerator StartShoot()
        {
            base.StartCoroutine(this.loop());
            yield return null;
            yield break;
        }

        private IEnumerator loop()
        {
            yield return new WaitForSeconds(0.3f);
            // Requires a Rigidbody on this object. This stops the upward push Move_DemonRage gives
            // it.
            this.GetComponent<Rigidbody>().velocity = Vector3.zero;
            yield return new WaitForSeconds(1.7f);
            // A missing or dead target leaves the previous Target in place.
            if (this.me.data.targetData != null)
            {
                if (!this.me.data.targetData.Dead)
                {
                    // The faster drain and the one swing belong to the old target.
                    if (this.Target != this.me.data.targetData.unit)
                    {
                        this.ismad = false;
                        this.alreadydead = false;
                    }
                    this.Target = this.me.data.targetData.unit;
                }
            }
            // Each pass starts a new copy, so the velocity reset and retarget repeat every 2 s.
            base.StartCoroutine(this.loop());
            yield break;
        }

        private void Update()
        {
            if (this.Target == null)
            {
                // With no target only the far end follows this object; point 0 keeps its last
                // value.
                this.LineRenderer.SetPosition(1, base.transform.position);
            }
            else
            {
                this.LineRenderer.SetPosition(0, base.transform.position);
                this.LineRenderer.SetPosition(1, this.Target.data.head.position);
                // Infinite health gets reset to 1000 and switches on the faster drain while that
                // unit stays the target. For example, with max 1000 it loses 500 per second
                // instead of 100.
                if (this.Target.data.health == float.PositiveInfinity)
                {
                    this.Target.data.health = 1000f;
                    this.ismad = true;
                }
                // Health keeps dropping below zero while the same unit stays the target.
                this.Target.data.health = ((!this.ismad) ? (this.Target.data.health - this.Target.data.maxHealth / 10f * Time.deltaTime) : (this.Target.data.health - this.Target.data.maxHealth / 2f * Time.deltaTime));
                // Once the target is at zero or below, the owner's melee swing event fires once.
                if (this.Target.data.health <= 0f && !this.alreadydead)
                {
                    GameModeService service = ServiceLocator.GetService<GameModeService>();
                    // If the service is missing or the curtains are closed, alreadydead stays
                    // false and the check repeats next frame.
                    if (service != null && service.CurrentGameMode?.CurtainController?.AreCurtainsClosed == false)
                    {
                        // me must hold a MeleeWeapon as its right weapon for this call.
                        this.me.data.weaponHandler.rightWeapon.GetComponent<MeleeWeapon>().swingEvent.Invoke();
                        this.alreadydead = true;
                    }
                }
            }
        }

        /// <summary>
        /// True after this target showed infinite health; cleared when loop switches to a new
        /// target.
        /// </summary>
        private bool ismad = false;
    }
}
