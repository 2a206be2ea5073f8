/*
 * Harmony patches around VerticalCurtainController.PeekCurtains that keep a battle going while an
 * Immortality unit belongs to the team the curtain label shows as losing. The prefix first honours
 * the "Matches Dont End" setting. Otherwise it reads the controller's private text fields by
 * reflection and, on a mismatch, swaps the label, reopens the curtains and skips the original
 * peek. The postfix repeats the team check after the original has run, without touching the text.
 */
using HarmonyLib;
using System;
using UnityEngine;
using Landfall.TABS.GameMode;
using Landfall.TABS;

namespace OBNETO
{
    [HarmonyPatch(typeof(VerticalCurtainController), "PeekCurtains", new Type[] {})]
    public static class DontDie
    {
        static bool Prefix(VerticalCurtainController __instance)
        {

            // Only a currentValue of exactly 1 counts as on; any other value falls through to the
            // label checks.
            int currentSettingValue = ServiceLocator.GetService<GlobalSettingsHandler>().GetSettingsInstance("Matches Dont End").currentValue;
            if (currentSettingValue == 1)
            {
                // With the setting on, every peek is skipped and a new StartTimeScaleForTime is
                // made on each call, with no check for an existing one.
                GameObject scripty = new GameObject();
                scripty.AddComponent<StartTimeScaleForTime>();
                return false;
            }




            // The private fields are looked up by name, so if either name is absent from the
            // controller, GetField returns null and the GetValue call throws.
            LocalizeText localizeText = (LocalizeText)typeof(VerticalCurtainController).GetField("m_topText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(__instance);
            TMPro.TMP_Text TMPtext = (TMPro.TMP_Text)typeof(VerticalCurtainController).GetField("m_topSubText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(__instance);
            if (localizeText.LocaleID == "LABEL_RED_VICTORY")
            {
                // The loop returns at the first Immortality whose unit is on blue; those on red
                // are passed over. The unit lookup includes inactive children.
                foreach (Immortality I in UnityEngine.Object.FindObjectsOfType<Immortality>())
                {
                    if (I.transform.root.GetComponentInChildren<Unit>(true).Team == Team.Blue)
                    {
                        // Only the call that creates the StartTimeScaleForTime flips the label and
                        // subtitle. A later peek while one exists reopens the curtains but leaves
                        // the text as it is.
                        if (UnityEngine.Object.FindObjectOfType<StartTimeScaleForTime>() == null)
                        {
                            GameObject scripty = new GameObject();
                            scripty.AddComponent<StartTimeScaleForTime>();
                            localizeText.LocaleID = "LABEL_BLUE_VICTORY";
                            TMPtext.text = "Kinda Close";
                        }
                        // Reopening the curtains and returning false keeps the original peek from
                        // running for this call.
                        GameModeService gameModeService = ServiceLocator.GetService<GameModeService>();
                        gameModeService.CurrentGameMode.CurtainController.OpenCurtains();
                        return false;
                    }
                }
            }
            // Mirror of the red case with the teams swapped. A label flipped in the red case never
            // reaches here, because that case has already returned.
            if (localizeText.LocaleID == "LABEL_BLUE_VICTORY")
            {
                foreach (Immortality I in UnityEngine.Object.FindObjectsOfType<Immortality>())
                {
                    if (I.transform.root.GetComponentInChildren<Unit>(true).Team == Team.Red)
                    {
                        if (UnityEngine.Object.FindObjectOfType<StartTimeScaleForTime>() == null)
                        {
                            GameObject scripty = new GameObject();
                            scripty.AddComponent<StartTimeScaleForTime>();
                            localizeText.LocaleID = "LABEL_RED_VICTORY";
                            TMPtext.text = "Kinda Close";
                        }
                        GameModeService gameModeService = ServiceLocator.GetService<GameModeService>();
                        gameModeService.CurrentGameMode.CurtainController.OpenCurtains();
                        return false;
                    }
                }
            }
            // No Immortality is on the losing side, so the original peek runs and the match ends
            // normally.
            return true;
        }











        // Runs after the original peek, which may have left the label showing a victory. As in
        // the prefix, a StartTimeScaleForTime is made only if none exists yet.
        static void Postfix(VerticalCurtainController __instance)
        {
            LocalizeText localizeText = (LocalizeText)typeof(VerticalCurtainController).GetField("m_topText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(__instance);
            if (localizeText.LocaleID == "LABEL_RED_VICTORY")
            {
                // Unlike the prefix, this loop does not return, so each matching Immortality calls
                // OpenCurtains again.
                foreach (Immortality I in UnityEngine.Object.FindObjectsOfType<Immortality>())
                {
                    if (I.transform.root.GetComponentInChildren<Unit>(true).Team == Team.Blue)
                    {
                        if (UnityEngine.Object.FindObjectOfType<StartTimeScaleForTime>() == null)
                        {
                            GameObject scripty = new GameObject();
                            scripty.AddComponent<StartTimeScaleForTime>();
                        }
                        GameModeService gameModeService = ServiceLocator.GetService<GameModeService>();
                        gameModeService.CurrentGameMode.CurtainController.OpenCurtains();
                    }
                }
            }
            if (localizeText.LocaleID == "LABEL_BLUE_VICTORY")
            {
                foreach (Immortality I in UnityEngine.Object.FindObjectsOfType<Immortality>())
                {
                    if (I.transform.root.GetComponentInChildren<Unit>(true).Team == Team.Red)
                    {
                        if (UnityEngine.Object.FindObjectOfType<StartTimeScaleForTime>() == null)
                        {
                            GameObject scripty = new GameObject();
                            scripty.AddComponent<StartTimeScaleForTime>();
                        }
                        GameModeService gameModeService = ServiceLocator.GetService<GameModeService>();
                        gameModeService.CurrentGameMode.CurtainController.OpenCurtains();
                    }
                }
            }
        }
    }
}
