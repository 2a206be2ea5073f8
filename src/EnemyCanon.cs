/*
 * SlowProjectileSpawner, once battle starts, creates a small glowing sphere above its unit's head
 * every 0.125 seconds and gives it a SlowProjectile owned by that unit. Each projectile refreshes
 * its target from the owner's target head every half second and moves straight toward it. On
 * hitting another unit, it deals damage, knocks that unit back and leaves a short-lived explosion,
 * then destroys itself.
 */
using Landfall.TABS;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace OBNETO
{
	public class SlowProjectile : MonoBehaviour
	{
		/// <summary>
		/// Awake runs inside AddComponent, before the spawner sets OwnerUnit, so the first lookup
		/// finds no owner. The sphere then sits still until the lookup half a second later.
		/// </summary>
		Transform Target;
		public Unit OwnerUnit;

		private void Awake()
		{
			StartCoroutine(loop());
		}
        void OnCollisionEnter(Collision other)
        {
			if (other.transform.root.GetComponent<Unit>())
			{
				Unit unit = other.transform.root.GetComponent<Unit>();
				// Only the owner's own unit is excluded, so any other unit, teammates included,
				// takes the hit.
				if (unit != OwnerUnit)
				{

					unit.data.healthHandler.TakeDamage(11f, other.transform.forward, OwnerUnit, DamageType.Blunt);
					foreach (Rigidbody rigidbody in unit.GetComponentsInChildren<Rigidbody>())
					{
						// A force of 1000 along the reverse of the hit unit's head direction goes
						// to every rigidbody of that unit, pushing it backward.
						rigidbody.AddForce(unit.data.head.forward * -1000);
					}
					GameObject explosion = UnityEngine.Object.Instantiate(Loader.ChestProjectilleExplosion);
					explosion.AddComponent<AudioSource>().clip = Loader.ProjectileExplo;
					explosion.GetComponent<AudioSource>().loop = false;
					explosion.GetComponent<AudioSource>().volume /= 10;
					explosion.GetComponent<AudioSource>().Play();
					explosion.GetComponentInChildren<ParticleSystemRenderer>().material = GarySetups.Fastmat(GetComponent<MeshRenderer>().material.color, true);
					explosion.AddComponent<RemoveAfterSeconds>().seconds = 2f;
					explosion.transform.position = transform.position;
					Destroy(this.gameObject);
				}
			}
		}

		void Update()
		{
			if (Target != null)
			{
				Vector3 targetPos = Target.transform.position;
				float speed = 14f;
				// MoveTowards caps each step at 14 times frame time, so at 60 fps the sphere
				// closes about 0.23 units per frame and never overshoots.
				transform.position = Vector3.MoveTowards(this.transform.position, targetPos, speed * Time.deltaTime);
				
			}
		}

		IEnumerator loop()
		{
			try
			{
				if (OwnerUnit != null)
				{
					if (OwnerUnit.data.targetData.head != null)
					{
						this.Target = OwnerUnit.data.targetData.head.transform;
					}
				}
			}
			catch (NullReferenceException)
			{

			}
			yield return new WaitForSeconds(0.5f);
			// Each run starts a fresh coroutine before finishing, so the lookup repeats every 0.5
			// seconds for the projectile's lifetime.
			StartCoroutine(loop());
		}
	}

	public class SlowProjectileSpawner : GameStateListener
	{
		public float intensity = 25f;
		public override void OnEnterPlacementState()
		{

		}
		public override void OnEnterBattleState()
		{
			StartCoroutine(loop());
		}

		IEnumerator loop()
		{
			// Destroying the component also stops its coroutines, which is what ends this spawning
			// chain once the unit is dead.
			if (GetComponent<Unit>().data.Dead)
			{
				Destroy(this);
			}
			yield return new WaitForSeconds(0.125f);
			GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			sphere.transform.localScale /= 4;
			sphere.transform.position = GetComponent<Unit>().data.head.transform.position + Vector3.up * 4f;
			sphere.AddComponent<SlowProjectile>().OwnerUnit = GetComponent<Unit>();
			sphere.AddComponent<DestroySelfWhenUnitDestroyed>().unit = GetComponent<Unit>();
			sphere.AddComponent<Rigidbody>().useGravity = false;

			// Integer Random.Range excludes the upper bound, so colorint is 0, 1 or 2 and exactly
			// one colour block runs.
			int colorint = UnityEngine.Random.Range(0, 3);
			if (colorint == 0)
			{
				sphere.GetComponent<MeshRenderer>().material = GarySetups.Fastmat(Color.green, false);
				sphere.GetComponent<MeshRenderer>().material.EnableKeyword("__EMISSION");
				sphere.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", Color.green * intensity);
			}
			if (colorint == 1)
			{
				sphere.GetComponent<MeshRenderer>().material = GarySetups.Fastmat(Color.cyan, false);
				sphere.GetComponent<MeshRenderer>().material.EnableKeyword("__EMISSION");
				sphere.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", Color.cyan * intensity);
			}
			if (colorint == 2)
			{
				sphere.GetComponent<MeshRenderer>().material = GarySetups.Fastmat(Color.magenta, false);
				sphere.GetComponent<MeshRenderer>().material.EnableKeyword("__EMISSION");
				sphere.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", Color.magenta * intensity);
			}

			StartCoroutine(loop());
		}
	}
}
