// The host's part only: awakes the game's ServiceLocator, loads the plug-in as BepInEx does, runs frames until
// it has loaded and prints the Secret faction's units with their costs; then spawns the four new units against
// three Secret units, enters battle, runs some seconds (asking GARY's fist for one attack, as the game's AI
// would) and prints what became of each unit.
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

var mode = ServiceLocator.GetService<Landfall.TABS.GameMode.GameModeService>().CurrentGameMode;
Unit Spawn(string name, Team team, float x, float z) =>
    secret.Units.Single(u => u.Entity.Name == name).Spawn(new Vector3(x, 0, z), Quaternion.identity, team);
var units = new[] { "Deforester", "Chest Dude", "GARY", "Jotaro Kujo" }.Select((n, i) => Spawn(n, Team.Red, i * 3, 0))
    .Concat(new[] { "UNIT_SECRET_KNIGHT", "UNIT_SECRET_ARCHER", "UNIT_LEGACY_LEG_DARKP" }.Select((n, i) => Spawn(n, Team.Blue, i * 3, 6)))
    .ToArray();
EngineLoop.Tick(0.02f);
mode.EnterBattleState();
EngineLoop.Run(3f);
var gary = units[2];
Console.WriteLine("GARY swings his fist.");
gary.data.weaponHandler.Attack(gary.data.targetMainRig.transform.position, gary.data.targetMainRig, gary.transform.forward, WeaponHandler.ForceWeapon.Right);
EngineLoop.Run(3f);
foreach (var u in units)
    Console.WriteLine($"  {u.Team,-4} {u.unitBlueprint.Entity.Name,-22} health {u.data.health,10:0.#}  dead {u.data.Dead,-5}  frozen {u.IsFrozen}");
