/*
 * On Awake, gives the unit a random combat move by instantiating one prefab from the Landfall
 * content database's combat moves as a child of the unit's root.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using TMPro;
using System.Linq;
using DM;
using System;

namespace OBNETO
{
	public class OnEquipWorky : MonoBehaviour
	{
		public LandfallContentDatabase landfallContentDatabase;

		private void Awake()
		{
			var contentDatabase = DM.ContentDatabase.Instance().LandfallContentDatabase;
			if (transform.root.GetComponent<Unit>() && contentDatabase != null)
			{
				GameObject[] arr = contentDatabase.GetCombatMoves().ToArray();
				Instantiate(arr[UnityEngine.Random.Range(0, arr.Length)], transform.root);
			}
		}
	}
}
