/*
 * Supplies the shared setup every test class calls. Load brings the plug-in up once per process
 * through the BepInEx chainloader, and Scene loads a fresh scene on top of it. The remaining
 * helpers spawn Secret-faction units and read private engine state by reflection. The loaded flag
 * and the captured log are static, so every call after the first Load reuses the same plug-in
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using DM;
using Landfall.TABS;
using Landfall.TABS.GameMode;
using TFBGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The plug-in and the engine hold static state: the tests run one at a time on one loaded plug-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBNETO.Tests
{
    /// <summary>Plays the host: loads the plug-in once, as BepInEx and the game would, and starts each test clean.</summary>
    static class Host
    {
        static readonly StringWriter log = new();
        static bool loaded;

        internal static string Log => log.ToString();

        internal static void Load()
        {
            if (loaded) return;
            loaded = true;
            // Console output is redirected before plug-ins load, so their start-up messages land
            // in Log for LoadTests to read.
            Console.SetOut(log);
            // The service locator object is created before the plug-in loads, so it is already
            // present when plug-in start-up code runs.
            new GameObject("ServiceLocator").AddComponent<ServiceLocator>();
            Chainloader.LoadPlugins(typeof(Loader).Assembly);
            // One second of frames lets start-up work that spans frames finish before any test
            // looks.
            EngineLoop.Run(1f);
        }

        /// <summary>Loads the plug-in if needed, then a fresh scene.</summary>
        internal static void Scene(string name = "Test")
        {
            Load();
            SceneManager.LoadScene(name);
            // Time scale is global and some tests change it, so each scene starts back at 1.
            Time.timeScale = 1f;
        }

        internal static Faction Secret => (Faction)SLMALoader.SDic["factions"]["Secret"];
        /// <summary>
        /// Single throws when the name is missing from the faction or appears in it twice.
        /// </summary>
        internal static UnitBlueprint Blueprint(string name) => Secret.Units.Single(u => u.Entity.Name == name);

        internal static Unit Spawn(string name, Team team, float x = 0, float z = 0) =>
            Blueprint(name).Spawn(new Vector3(x, 0, z), Quaternion.identity, team);

        internal static BaseGameMode Mode => ServiceLocator.GetService<GameModeService>().CurrentGameMode;

        internal static Color Highlight(Unit unit) => Field<Highlighter>(unit, "m_highlighter").color;

        internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
            Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, was {actual}");

        internal static void Attack(Unit attacker, Unit target) =>
            attacker.data.weaponHandler.Attack(target.data.mainRig.transform.position, target.data.mainRig, Vector3.up, WeaponHandler.ForceWeapon.Right);

        /// <summary>
        /// Reads a field of the instance's runtime type, public or not. An unknown name gives a
        /// null FieldInfo and so a NullReferenceException.
        /// </summary>
        internal static T Field<T>(object instance, string name) =>
            (T)instance.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(instance);

        internal static Dictionary<DatabaseID, GameObject> Table(string name) =>
            Field<Dictionary<DatabaseID, GameObject>>(ContentDatabase.Instance().LandfallContentDatabase, name);
    }
}
