/*
 * Gives a unit a recurring rage that mutilates every enemy unit. Startrage starts loop, which
 * stays calm for 7 s and then enraged for 2 s in a 9 s cycle, and slowloop, which checks every 0.2
 * s. During rage, each check hits every unit on another team. It spawns blood and slice effects at
 * the head, legs and hands, scales limbs, feet, arms and held weapons to zero, releases grips,
 * sets control to -1, and destroys the GameObject of every special ability. Startrage also
 * launches an InfiniteParticle from the unit's head and records it in gl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

namespace OBNETO
{
	public class Move_DemonRage : MonoBehaviour
	{
		private void Awake()
		{
			this.sliceeffect = Loader.SliceEffect;
		}

		private IEnumerator loop()
		{
			// The first rage begins 7 s after Startrage.
			yield return new WaitForSeconds(7f);
			this.IsEnraged = true;
			yield return new WaitForSeconds(2f);
			this.IsEnraged = false;
			base.StartCoroutine(this.loop());
			yield break;
		}

		private IEnumerator slowloop()
		{
			// Outside rage, a pass only waits and restarts itself.
			if (this.IsEnraged)
			{
				foreach (Unit unit in UnityEngine.Object.FindObjectsOfType<Unit>())
				{
					// Units already hit are hit again on every pass, about ten times in each 2 s
					// rage window. Scaling zero by zero keeps them at zero.
					if (unit.Team != this.gameObject.GetComponent<Unit>().Team)
					{
						this.PlayBlood(unit.data.head, this.sliceeffect);
						this.PlayBlood(unit.data.legRight, this.sliceeffect);
						this.PlayBlood(unit.data.legLeft, this.sliceeffect);
						this.PlayBlood(unit.data.leftHand, this.sliceeffect);
						this.PlayBlood(unit.data.rightHand, this.sliceeffect);
						this.PlaySlice(unit.data.head, this.sliceeffect);
						this.PlaySlice(unit.data.legRight, this.sliceeffect);
						this.PlaySlice(unit.data.legLeft, this.sliceeffect);
						this.PlaySlice(unit.data.leftHand, this.sliceeffect);
						this.PlaySlice(unit.data.rightHand, this.sliceeffect);
						// Multiplying by zero cannot be undone by a later multiply, so these parts
						// stay hidden.
						unit.data.head.transform.localScale *= 0f;
						unit.data.legRight.transform.localScale *= 0f;
						unit.data.legLeft.transform.localScale *= 0f;
						unit.data.leftHand.transform.localScale *= 0f;
						unit.data.rightHand.transform.localScale *= 0f;
						unit.data.footLeft.transform.localScale *= 0f;
						unit.data.footRight.transform.localScale *= 0f;
						unit.data.leftArm.transform.localScale *= 0f;
						unit.data.rightArm.transform.localScale *= 0f;
						if (unit.data.weaponHandler.rightWeapon != null)
						{
							unit.data.weaponHandler.rightWeapon.transform.localScale *= 0f;
						}
						if (unit.data.weaponHandler.leftWeapon != null)
						{
							unit.data.weaponHandler.leftWeapon.transform.localScale *= 0f;
						}
						unit.holdingHandler.LetGoOfAll();
						unit.data.ragdollControl = -1f;
						unit.data.muscleControl = -1f;
						Landfall.TABS.UnitEditor.SpecialAbility[] componentsInChildren = unit.gameObject.GetComponentsInChildren<Landfall.TABS.UnitEditor.SpecialAbility>();
						for (int i = 0; i < componentsInChildren.Length; i++)
						{
							// The whole GameObject holding each ability is destroyed, not just the
							// component as in CurseofBinding.
							UnityEngine.Object.Destroy(componentsInChildren[i].gameObject);
						}
					}
				}
			}
			yield return new WaitForSeconds(0.2f);
			base.StartCoroutine(this.slowloop());
			yield break;
		}

		public IEnumerator Startrage()
		{
			base.StartCoroutine(this.loop());
			base.StartCoroutine(this.slowloop());
			// Each Startrage call launches another particle, so it should run once per unit.
			this.ShootParticle();
			yield return null;
			yield break;
		}

		private void Update()
		{
		}

		private void ShootParticle()
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Loader.InfiniteParticle);
			gameObject.transform.position = base.GetComponent<Unit>().data.head.position;
			// It rises at 7 units per second with gravity off until InfiniteParticle stops it
			// after 0.3 s, about 2.1 units above the head.
			gameObject.AddComponent<Rigidbody>().AddForce(0f, 7f, 0f, ForceMode.VelocityChange);
			gameObject.GetComponent<Rigidbody>().useGravity = false;
			gameObject.GetComponent<Rigidbody>().freezeRotation = true;
            gameObject.GetComponent<MeshRenderer>().material = GarySetups.Fastmat(Color.black, false);
			InfiniteParticle infiniteParticle = gameObject.AddComponent<InfiniteParticle>();
			infiniteParticle.me = base.GetComponent<Unit>();
			DestroySelfWhenUnitDestroyed destroySelfWhenUnitDestroyed = gameObject.AddComponent<DestroySelfWhenUnitDestroyed>();
			destroySelfWhenUnitDestroyed.unit = base.GetComponent<Unit>();
			// gl must be assigned before Startrage runs.
			this.gl.ip = infiniteParticle;
		}

		private void PlaySlice(Transform tr, GameObject sliceEffect)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(sliceEffect, null);
			gameObject.transform.localScale *= 2f;
			gameObject.transform.position = tr.position;
			gameObject.transform.rotation = tr.rotation;
			// The integer Random.Range gives 0 to 719 degrees, turning the effect about a diagonal
			// axis through the part.
			gameObject.transform.RotateAround(tr.position, Vector3.one, UnityEngine.Random.Range(0, 720));
			gameObject.GetComponent<CodeAnimation>()?.PlayIn();
			// Slice effects are removed after 0.5 s; PlayBlood's effects last 1 s.
			RemoveAfterSeconds removeAfterSeconds = gameObject.AddComponent<RemoveAfterSeconds>();
			removeAfterSeconds.seconds = 0.5f;
		}

		private void PlayBlood(Transform tr, GameObject sliceEffect)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Loader.Blood, null);
			gameObject.transform.position = tr.transform.position;
			RemoveAfterSeconds removeAfterSeconds = gameObject.AddComponent<RemoveAfterSeconds>();
			removeAfterSeconds.seconds = 1f;
		}

		public GameObject sliceeffect;

		public GaryListner gl;

		public bool IsEnraged;
	}
}
