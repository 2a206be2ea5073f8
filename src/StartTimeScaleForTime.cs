/*
 * Keeps a battle running until the next placement state. While alive, it forces Time.timeScale to
 * 1 and reopens the curtains every frame. On creation, it queues its own destruction on the
 * current game mode's private placement-state sequencer, read through reflection.
 */
using DM;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.GameMode;
using Landfall.TABS.GameState;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OBNETO
{
	public class StartTimeScaleForTime : MonoBehaviour
	{
		GameModeService service;
		public void Awake()
		{
			service = ServiceLocator.GetService<GameModeService>();
			StartCoroutine(Call());
		}
		private void Update()
		{
			Time.timeScale = 1f;
			service.CurrentGameMode.CurtainController.OpenCurtains();
		}
		IEnumerator Call()
        {
			TaskSequencer taskSequencer = (TaskSequencer)typeof(BaseGameMode).GetField("m_enterPlacementStateSequencer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(service.CurrentGameMode);
			taskSequencer.AddTask(new TaskSequence(() => DestroySelf()));
			yield return null;
		}

		IEnumerator DestroySelf()
        {
            try
            {
				// Destroying the GameObject removes this component with it, which ends the
				// per-frame forcing.
				GameObject.Destroy(this.gameObject);
			}
			catch(Exception)
            {

            }
			yield return new WaitForSeconds(0f);
		}
	}
}
