// The host's part only: awakes the game's ServiceLocator, loads the plug-in as BepInEx does, runs frames until
// it has loaded, and prints the Secret faction's units with their costs.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using Landfall.TABS;
using UnityEngine;

new GameObject("ServiceLocator").AddComponent<ServiceLocator>();
Chainloader.LoadPlugins(typeof(OBNETO.UManager).Assembly);
Faction secret = null;
for (int frame = 0; frame < 500 && secret?.Units.Any(u => u.Entity.Name == "Jotaro Kujo") != true; frame++)
{
    EngineLoop.Tick(0.02f);
    secret = SLMALoader.SDic.TryGetValue("factions", out var factions) ? (Faction)factions["Secret"] : null;
}
Console.WriteLine("Secret faction, by cost:");
foreach (var bp in secret.Units) Console.WriteLine($"  {bp.GetUnitCost(true),6}  {bp.Entity.Name}");
