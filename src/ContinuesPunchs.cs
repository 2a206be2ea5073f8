/*
 * Spawns a burst of punch objects in front of this object every 0.025 seconds while Stoppunchs is
 * false. Each punch carries a HitOnTrigger that damages, queues or pushes the units it collides
 * with. The loop coroutine builds one template punch and clones it into a jittered grid of hands.
 * It aims them all at the position taken from GoInfrontofUnitEnemy, then reschedules itself.
 * FixedUpdate keeps a looping AudioSource in step with Stoppunchs, which StopStarPlatinuim sets to
 * end the barrage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SLMAcore;
namespace OBNETO
{
    public class ContinuesPunchs : MonoBehaviour
    {
        public int Gridx = 6;
        public int Gridy = 6;
        public bool Stoppunchs = false;
        /// <summary>
        /// Holds only the hands cloned in the current burst so they can be given the aimed
        /// rotation; it is emptied at the end of each burst.
        /// </summary>
        private List<GameObject> allhands = new List<GameObject>();

        /// <summary>
        /// Each run emits at most one burst, waits 0.025 s and starts a fresh copy of itself, so
        /// the cycle keeps ticking while Stoppunchs is true and bursts resume if it is cleared.
        /// </summary>
        private IEnumerator loop()
        {
            if (!Stoppunchs)
            {
                GameObject punch = Instantiate(Loader.SPPunch);
                punch.transform.localPosition = transform.localPosition  + transform.forward;
                punch.transform.parent = transform;
                // Clones made from this punch copy the component along with its seconds value.
                punch.AddComponent<RemoveAfterSeconds>().seconds = 0.025f;
                punch.AddComponent<HitOnTrigger>().jotaro = GetComponent<GoInfrontofUnitEnemy>().Jotaro.GetComponent<Jotaro>();
                
                // x and y run from 1 to Gridx-1 and Gridy-1, so the defaults give 5 × 5 = 25 hands
                // per burst, and a size of 1 or less gives none.
                for (int x = 1; x < Gridx; x++)
                {
                    for (int y = 1; y < Gridy; y++)
                    {
                        if (!Stoppunchs)
                        {
                            GameObject hand = Instantiate(punch, transform);
                            hand.transform.localPosition = punch.transform.localPosition;
                            // Subtracting forward × -4.5 moves the hand forward by a random 0 to
                            // 4.5 units.
                            hand.transform.localPosition -= hand.transform.forward * -4.5f * (UnityEngine.Random.Range(0f, 100f) / 100f);
                            if (x <= 0) { hand.transform.localPosition -= punch.transform.right * (x - 2.5f) * (UnityEngine.Random.Range(30f, 120f) / 100f); }
                            // The sideways offset is (x - 2.5) times a random 0.3 to 1.2, so x = 1
                            // shifts left by 1.5 × factor and x = 5 shifts right by 2.5 × factor;
                            // y does the same along up.
                            if (x >= 0) { hand.transform.localPosition += punch.transform.right * (x - 2.5f) * (UnityEngine.Random.Range(30f, 120f) / 100f); }
                            if (y <= 0) { hand.transform.localPosition -= punch.transform.up * (y - 2.5f) * (UnityEngine.Random.Range(30f, 120f) / 100f); }
                            if (y >= 0) { hand.transform.localPosition += punch.transform.up * (y - 2.5f) * (UnityEngine.Random.Range(30f, 120f) / 100f); }

                            allhands.Add(hand); 
                        }
                    }
                }

                // Only the template is aimed at posnoY, and the clones then copy its world
                // rotation, so every hand faces the same point.
                punch.transform.LookAt(GetComponent<GoInfrontofUnitEnemy>().posnoY);
                foreach (GameObject g in allhands)
                {
                    g.transform.rotation = punch.transform.rotation;
                }
                allhands.Clear();
            }
                
            yield return new WaitForSeconds(0.025f);
            StartCoroutine(loop());
        }
        private void Awake() { StartCoroutine(loop()); }

        /// <summary>
        /// Records whether PlaySound's looping source is attached, so FixedUpdate adds or removes
        /// it only when Stoppunchs changes.
        /// </summary>
        public bool isplayingsound = false;
        private void PlaySound()
        {
            // Loops Loader.clip2 at 0.6 volume until StopSound destroys the component.
            gameObject.AddComponent<AudioSource>().clip = Loader.clip2;
            gameObject.GetComponent<AudioSource>().playOnAwake = false;
            gameObject.GetComponent<AudioSource>().loop = true;
            gameObject.GetComponent<AudioSource>().volume = 0.6f;
            gameObject.GetComponent<AudioSource>().Play();
        }
        private void StopSound()
        {
            // Exceptions from Destroy are swallowed, so a stop with no source is silent.
            try { Destroy(gameObject.GetComponent<AudioSource>()); }
            catch (System.SystemException) { }
        }

        private void FixedUpdate()
        {
            if(Stoppunchs && isplayingsound) 
            {
                StopSound();
                isplayingsound = false;
            }
            if (!Stoppunchs && !isplayingsound)
            {
                PlaySound();
                isplayingsound = true;
            }
        }
    }

    /// <summary>
    /// Reacts to collisions, not triggers. It hits the root Unit of whatever it touches and skips
    /// jotaro's own unit.
    /// </summary>
    public class HitOnTrigger : MonoBehaviour
    {
        public Jotaro jotaro;

        public void OnCollisionEnter(Collision collision)
        { 
            // Any exception, such as a root without a Unit, aborts the hit silently.
            try
            {
                Landfall.TABS.Unit unit = collision.transform.root.GetComponent<Landfall.TABS.Unit>();
                if (unit == jotaro.GetComponent<Landfall.TABS.Unit>()) { return; }
                // While IstimeStoped is true, damage is deferred by queueing the unit in DamageQue
                // instead of dealing 4 blunt damage now.
                if (!jotaro.IstimeStoped)
                {
                    unit.data.healthHandler.TakeDamage(4f, unit.data.mainRig.transform.forward * -0.5f, null, DamageType.Blunt);
                }
                else 
                {
                    jotaro.DamageQue.Add(unit);
                }
                // The impulse of 60 applies in both branches, so time-stopped units are still
                // knocked back.
                unit.data.mainRig.AddForce(unit.data.mainRig.transform.forward * -60f, ForceMode.Impulse);
            }
            catch (System.Exception) { }
        }
    }
}
