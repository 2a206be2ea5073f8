/*
 * Slowly kills the unit it sits on and ends the battle if that empties its team. Each frame it
 * pushes the torso down and zeroes muscle and ragdoll control. While iterations is not negative it
 * also removes a tenth of max health, scaled by the blueprint's health multiplier. Infinite health
 * is first capped to 9999999 unless the unit has an Immortality component. When health reaches
 * zero, the unit is marked dead once, the game mode is told, that team's googly eyes die, and if
 * no teammate is alive the other team wins. A coroutine started in Awake strips special abilities
 * every real-time second.
 */
using System;
using System.Collections;
using Unity.Entities;
using UnityEngine;
using Landfall.TABS;
using Landfall.TABS.GameMode;
using Landfall.TABS.AI.Systems;

namespace OBNETO
{
	public class CurseofBinding : MonoBehaviour
	{
		private void Awake()
		{
			this.alreadydead = false;
			this.unit = base.gameObject.GetComponent<Unit>();
			this.children = this.unit.gameObject.GetComponentsInChildren<Transform>();
			base.StartCoroutine(this.LaggyEvents());
		}

		private void Update()
		{
			// VelocityChange ignores the torso's mass, so each frame adds 20 units per second of
			// downward speed directly.
			this.unit.data.torso.GetComponent<Rigidbody>().AddForce(new Vector3(0f, -20f, 0f), ForceMode.VelocityChange);
			this.unit.data.muscleControl = 0f;
			this.unit.data.ragdollControl = 0f;
			// The drain runs iterations + 1 times, because it stops only once the counter is
			// negative. With iterations 3 and a multiplier of 1, that is four frames of max/10
			// each, or 40% of max health.
			if (this.iterations >= 0)
			{
				if (this.unit.data.health == float.PositiveInfinity)
				{
					// Units with Immortality keep infinite health, and infinity minus any finite
					// amount stays infinite, so they never reach zero here.
					if (!this.unit.gameObject.GetComponentInChildren<Immortality>())
					{
						this.unit.data.health = 9999999f;
					}
				}
				this.unit.data.health = this.unit.data.health - this.unit.data.maxHealth / 10f * this.unit.unitBlueprint.healthMultiplier;
				this.iterations--;
			}
			// alreadydead makes the death handling below run at most once per component.
			if (this.unit.data.health <= 0f && !this.alreadydead)
			{
				GameModeService service = ServiceLocator.GetService<GameModeService>();
				this.GetComponent<Unit>().GetComponentInChildren<DataHandler>().Dead = true;
				this.alreadydead = true;
				service.CurrentGameMode.WinConditionPropagator.OnUnitDied(this.unit);
				TeamSystem teamSystem = Unity.Entities.World.Active.GetOrCreateManager<TeamSystem>();
				// The Red and Blue branches mirror each other, and only the unit's own team is
				// handled.
				if (this.GetComponent<Unit>().Team == Landfall.TABS.Team.Red)
				{
					// Only googly eyes whose root object holds a Unit on this team are made to
					// die.
					foreach (GooglyEye googlyEye in UnityEngine.Object.FindObjectsOfType<GooglyEye>())
					{
						if (googlyEye.transform.root.GetComponent<Unit>() != null)
						{
							if (googlyEye.transform.root.GetComponent<Unit>().Team == Landfall.TABS.Team.Red)
							{
								googlyEye.Die();
							}
						}
					}
					int livingUnits = 0;
					foreach (Unit unit in teamSystem.GetTeamUnits(Landfall.TABS.Team.Red))
					{
						if (!unit.data.Dead)
						{
							livingUnits++;
						}
					}
					// The cursed unit is already marked Dead above, so this count covers the other
					// units on its team. With none of them left alive, the other team is declared
					// the winner.
					if (livingUnits == 0)
					{
						service.CurrentGameMode.OnWinnerDecided(Landfall.TABS.Team.Blue, "Not Even Close");
						service.CurrentGameMode.DecideWinner(Landfall.TABS.Team.Blue, "Not Even Close");
					}
				}
				if (this.GetComponent<Unit>().Team == Landfall.TABS.Team.Blue)
				{
					foreach (GooglyEye googlyEye2 in UnityEngine.Object.FindObjectsOfType<GooglyEye>())
					{
						if (googlyEye2.transform.root.GetComponent<Unit>() != null)
						{
							if (googlyEye2.transform.root.GetComponent<Unit>().Team == Landfall.TABS.Team.Blue)
							{
								googlyEye2.Die();
							}
						}
					}
					int livingUnits = 0;
					foreach (Unit unit2 in teamSystem.GetTeamUnits(Landfall.TABS.Team.Blue))
					{
						if (!unit2.data.Dead)
						{
							livingUnits++;
						}
					}
					if (livingUnits == 0)
					{
						service.CurrentGameMode.OnWinnerDecided(Landfall.TABS.Team.Red, "Not Even Close");
						service.CurrentGameMode.DecideWinner(Landfall.TABS.Team.Red, "Not Even Close");
					}
				}
				this.alreadydead = true;
			}
		}

		/// <summary>
		/// Each pass waits one second of real time, so it is unaffected by time scale. It then
		/// destroys every SpecialAbility component under the unit and starts a fresh copy of
		/// itself, repeating for the life of this component.
		/// </summary>
		private IEnumerator LaggyEvents()
		{
			yield return new WaitForSecondsRealtime(1f);
			foreach (Landfall.TABS.UnitEditor.SpecialAbility specialAbility in this.unit.gameObject.GetComponentsInChildren<Landfall.TABS.UnitEditor.SpecialAbility>())
			{
				UnityEngine.Object.Destroy(specialAbility);
			}
			base.StartCoroutine(this.LaggyEvents());
			yield break;
		}

		private Unit unit;

		private Transform[] children;

		/// <summary>
		/// Set from outside. A negative value stops the drain, while the downward push and control
		/// loss continue.
		/// </summary>
		public int iterations;

		public bool alreadydead = false;
	}
}
