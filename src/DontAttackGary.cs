/*
 * Harmony prefix on WeaponHandler.Attack. It cancels the attack whenever any Jotaro reports
 * IstimeStoped. It also cancels it when the target's root holds an Unattackable and the attacker's
 * unit cost is under 9999999; otherwise the original attack runs.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace OBNETO
{
	[HarmonyPatch(typeof(WeaponHandler), "Attack")]
	class DontAttackGary
	{
		static bool Prefix(WeaponHandler __instance, Vector3 position, Rigidbody targetRig, Vector3 forceDirection, WeaponHandler.ForceWeapon forceWeapon)
		{
			foreach (Jotaro jotaro in Object.FindObjectsOfType<Jotaro>())
			{
                if(jotaro.IstimeStoped)
                {
					return false;
                }
			}
			// A null target has nothing to check, so the attack goes ahead.
			if(targetRig == null)
			{
				return true;
			}
			if (targetRig.transform.root.gameObject.GetComponentInChildren<Unattackable>())
			{
				if(__instance.transform.root.GetComponentInChildren<Unit>().unitBlueprint.GetUnitCost(true) < 9999999)
				{
					return false;
				}
			}
			return true;
		}
	}
}
