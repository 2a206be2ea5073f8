/*
 * Harmony prefix that blocks every GameObject.SetActive call, true or false, on any object whose
 * root hierarchy contains an Immortality.
 */
using HarmonyLib;
using UnityEngine;

namespace OBNETO
{
	[HarmonyPatch(typeof(GameObject), "SetActive", new System.Type[]
	{
	typeof(bool)
	})]
	class DontSetActiveNo
	{
		static bool Prefix(GameObject __instance)
		{
			if (__instance.transform.root.GetComponentInChildren<Immortality>())
			{
				return false;
			}
			return true;
		}
	}
}
