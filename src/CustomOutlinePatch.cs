/*
 * Harmony postfix on Unit.SetHighlight. When the unit has a HighlightColor component, it takes the
 * private m_highlighter field and reapplies that component's color, overriding whatever color was
 * just set.
 */
using FhpSLib;
using HarmonyLib;
using TFBGames;
using Landfall.TABS;
using UnityEngine;

[HarmonyPatch(typeof(Unit), "SetHighlight")]
class CustomOutlinePatch
{
    [HarmonyPostfix]
    public static void Postfix(Unit __instance, ref Color highlightColor)
    {
        if (__instance.GetComponentInChildren<OBNETO.HighlightColor>() != null)
        {
            IHighlight highlighter = (IHighlight)OtherLibrary.GetField<Unit>(__instance, "m_highlighter");
            highlighter.BeginHighlight();
            highlighter.SetHighlightColor(__instance.GetComponentInChildren<OBNETO.HighlightColor>().color);
        }
    }
}
