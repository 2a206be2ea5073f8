/*
 * On each new scene, checks the active scene's name and, for four specific scenes, instantiates
 * the matching unlock prefab from Loader. Each prefab gets a hard-coded position, and some also
 * get a hard-coded scale or rotation. Placement and battle states do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.GameMode;

namespace OBNETO
{
	public class SecretUnlockSpawnerComp : GameStateListener
	{
		public override void OnEnterNewScene()
		{
			if (SceneManager.GetActiveScene().name == "02_Lvl2_Farmer_VC")
			{
				GameObject deforesterUnlock = UnityEngine.Object.Instantiate(Loader.UnlockDeforester);
				deforesterUnlock.transform.position = new Vector3(-11f, 1.8f, 23f);
				// This multiplies the prefab's own scale, giving half its authored size; the chest
				// unlock below is divided by 4 the same way, giving a quarter.
				deforesterUnlock.transform.localScale *= 0.5f;
			}
			if (SceneManager.GetActiveScene().name == "03_Lvl2_Ancient_VC")
			{
				GameObject chestDudeUnlock = UnityEngine.Object.Instantiate(Loader.UnlockChestDude);
				chestDudeUnlock.transform.position = new Vector3(5.05f, 13.95f, 27.95f);
				chestDudeUnlock.transform.localScale /= 4;
			}

			if (SceneManager.GetActiveScene().name == "05_Sandbox_Medieval_VC")
			{

				GameObject Jotaro = UnityEngine.Object.Instantiate(Loader.UnlockJotaroKujo);
				Jotaro.transform.position = new Vector3(33.4197F, 62.4325F, 137.4187F);
				// Here the scale is set outright to 6 on each axis rather than scaled from the
				// prefab's own.
				Jotaro.transform.localScale = new Vector3(6, 6, 6);
				Jotaro.transform.localRotation = new Quaternion(0.4323f, -0.5602f, -0.5572f, -0.4346f);
			}
			if (SceneManager.GetActiveScene().name == "00_Lvl2_Halloween_VC")
            {
				GameObject Gary = UnityEngine.Object.Instantiate(Loader.UnlockGary);
				Gary.transform.position = new Vector3(6.1375f, -2.05f, 30.4f);
				Gary.GetComponentInChildren<ParticleSystemRenderer>().material = GarySetups.Fastmat(Color.white, false);
			}
		}

		public override void OnEnterPlacementState()
		{
		}

		public override void OnEnterBattleState()
		{
		}
	}
}
