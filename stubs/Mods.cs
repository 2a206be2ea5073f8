// Stand-ins for the other mods' libraries that the plug-in calls (SLMA: GOSLMA, SLMALoader, SLMATool,
// SLMA.UPool.MyPool; FhpSLib: HelpLibrary, OtherLibrary; RedMoonAPI: SetEnabled) and for BepInEx (BepInPlugin,
// BaseUnityPlugin and, host side, the chainloader). Small working replacements written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DM;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using UnityEngine;

/// <summary>SLMA's hook component: on Start it hands the unit, weapon or projectile it sits on to the hooks.</summary>
public class GOSLMA : MonoBehaviour
{
    public static Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase> EditWeapons;
    public static Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase> EditClothes;
    public static Action<GameObject, int, Unit, LandfallContentDatabase> EditCombatMoves;
    public static Action<Unit, LandfallContentDatabase> CodeAfterSpawn;
    public static Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase> EditProjectiles;

    void Start()
    {
        var db = ContentDatabase.Instance().LandfallContentDatabase;
        var unit = GetComponent<Unit>();
        if (unit != null)
        {
            CodeAfterSpawn?.Invoke(unit, db);
            var props = unit.GetComponentsInChildren<PropItem>();
            var data = unit.unitBlueprint.m_propData;
            for (int i = 0; i < props.Length; i++) EditClothes?.Invoke(props[i].gameObject, props[i], i < data.Length ? data[i] : null, unit, i, db);
            var moves = unit.GetComponentsInChildren<SpecialAbility>();
            for (int i = 0; i < moves.Length; i++) EditCombatMoves?.Invoke(moves[i].gameObject, i, unit, db);
            return;
        }
        var owner = transform;
        while (owner != null && owner.GetComponent<Unit>() == null) owner = owner.parent;
        unit = owner == null ? null : owner.GetComponent<Unit>();
        var weapon = GetComponent<Weapon>();
        if (weapon != null && unit != null) EditWeapons?.Invoke(gameObject, unit.Team, unit, weapon as MeleeWeapon, weapon as RangeWeapon, db);
        var hit = GetComponent<ProjectileHit>();
        if (hit != null) EditProjectiles?.Invoke(gameObject, hit, unit, db);
    }
}

/// <summary>SLMA's loader: SDic holds the game's content by category and name.</summary>
public class SLMALoader
{
    static SLMALoader instance;
    public static Dictionary<string, Dictionary<string, object>> SDic { get; } = new();

    public static SLMALoader GetInstance()
    {
        if (instance != null) return instance;
        instance = new SLMALoader();
        var db = ContentDatabase.Instance().LandfallContentDatabase;
        Fill("clothes", db.m_characterProps.Values, g => g.name.StartsWith("CP_") ? g.name[3..] : g.name);
        Fill("moves", db.m_combatMoves.Values, g => g.name);
        Fill("weapons", db.m_weapons.Values, g => g.name);
        Fill("bases", db.m_unitBases.Values, g => g.name);
        Fill("projectiles", db.projectiles.Values, g => g.name);
        Fill("blueprints", db.blueprints, b => b.Entity.Name);
        Fill("factions", db.factions, f => f.Entity.Name);
        foreach (var b in db.m_unitBases.Values) if (b.GetComponent<GOSLMA>() == null) b.AddComponent<GOSLMA>();
        return instance;
    }

    static void Fill<T>(string category, IEnumerable<T> content, Func<T, string> key) =>
        SDic[category] = content.ToDictionary(key, c => (object)c);
}

public static class SLMATool
{
    /// <summary>A copy of the template named name, registered with the database and added to the faction if given.</summary>
    public static UnitBlueprint CreateUnit(string name, UnitBlueprint template, Faction faction, Sprite icon)
    {
        var bp = UnityEngine.Object.Instantiate(template);
        bp.name = name;
        bp.Entity = new DatabaseEntity(WorkshopContentType.OutfitProp) { Name = name };
        bp.Entity.GenerateNewID();
        ContentDatabase.Instance().LandfallContentDatabase.blueprints.Add(bp);
        if (faction != null) faction.Units = faction.Units.Append(bp).ToArray();
        return bp;
    }

    public static void UnitCost(UnitBlueprint bp, int cost)
    {
        bp.useCustomCost = true;
        bp.customCost = cost;
    }
}

namespace SLMA.UPool
{
    public static class MyPool
    {
        static readonly Dictionary<string, GameObject> pool = new();

        /// <summary>Keeps a copy of obj under name with those hideFlags; the pool's other options are not kept.</summary>
        public static void AddObject(string name, GameObject obj, bool copy, HideFlags hideFlags, Transform parent, int layer, bool active)
        {
            var kept = UnityEngine.Object.Instantiate(obj);
            kept.hideFlags = hideFlags;
            pool[name] = kept;
        }

        public static GameObject GetObject(string name) => pool.TryGetValue(name, out var g) ? g : null;
    }
}

namespace FhpSLib
{
    public static class HelpLibrary
    {
        public static void SetMoves(UnitBlueprint bp, GameObject[] moves) => bp.moves = moves;
    }

    public static class OtherLibrary
    {
        /// <summary>Reads an instance field by name, private ones included.</summary>
        public static object GetField<T>(T instance, string name) =>
            typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(instance);
    }
}

namespace RedMoonAPI
{
    public static class BehaviourExtensions
    {
        public static void SetEnabled(this Behaviour behaviour, bool value) => behaviour.enabled = value;
    }
}

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public class BaseUnityPlugin : MonoBehaviour { }
}

namespace BepInEx.Bootstrap
{
    /// <summary>Host side: adds every [BepInPlugin] class of the assembly to a new GameObject kept across scenes.</summary>
    public static class Chainloader
    {
        public static void LoadPlugins(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            {
                var host = new GameObject(type.GetCustomAttribute<BepInPlugin>().Name);
                UnityEngine.Object.DontDestroyOnLoad(host);
                host.AddComponent(type);
            }
        }
    }
}
