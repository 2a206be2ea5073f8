// Stand-in for the game's content database (namespace DM): the unit bases, props, moves, weapons, projectiles,
// blueprints, factions and voice bundles that the plug-in names, built once as assets. Art is blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using UnityEngine;

namespace DM
{
    [Serializable]
    public record struct DatabaseID(int modID, int id);

    [Serializable]
    public class DatabaseEntity
    {
        static int lastID = 1000;
        internal string unlockKey;
        public string Name { get; set; } = "";
        public DatabaseID GUID { get; set; }
        public DatabaseEntity(WorkshopContentType type) { }
        public void GenerateNewID() => GUID = new DatabaseID(0, ++lastID);
        public void SetUnlockKey(string key) => unlockKey = key;
        internal static DatabaseEntity New(string name = "")
        {
            var e = new DatabaseEntity(WorkshopContentType.OutfitProp) { Name = name };
            e.GenerateNewID();
            return e;
        }
    }

    public class AssetLoader
    {
        private Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = new();
    }

    public class ContentDatabase
    {
        static ContentDatabase instance;
        public static ContentDatabase Instance() => instance ??= new ContentDatabase();
        public AssetLoader AssetLoader { get; } = new();
        public LandfallContentDatabase LandfallContentDatabase { get; } = new();
    }

    public class LandfallContentDatabase
    {
        // The game's content: one prefab a line, in the bundle format of UnityEngine.AssetBundle.
        const string prefabs = @"
Humanoid
CP_BulletProofVest006: PropItem
CP_Western_pants001: PropItem
CP_evil_cleric_shirt001: PropItem
CP_KevlarHelmet001Goggles: PropItem
CP_Western_gloves001: PropItem
CP_VigilanteBoots001: PropItem
CP_ottomanian_scarf001: PropItem
CP_Ottomanian_hat001: PropItem
CP_ottomanian_Shirt001: PropItem
CP_Shirt001: PropItem
CP_Medieval_Pants002: PropItem
CP_Pirate_Belt004: PropItem
CP_Crusader_Knight_Boots: PropItem
Hover: Landfall.TABS.UnitEditor.SpecialAbility, Wings
Small_Hover: Landfall.TABS.UnitEditor.SpecialAbility, Wings
ProjectileDodge_Cool2: Landfall.TABS.UnitEditor.SpecialAbility
BlockAlways: Landfall.TABS.UnitEditor.SpecialAbility, Counter, BlockMove
FistReferencePeasant: WeaponItem, MeleeWeapon
Throw_FireBall: WeaponItem, RangeWeapon, WeaponForceAnimation, Cost
Throw_FireBall/ObjectTransform/p_Fireball_1 Prefabs_VB(Clone)/Mid/Fire_Idle: ParticleSystemRenderer
Throw_FireBall/ObjectTransform/p_Fireball_1 Prefabs_VB(Clone)/Mid/Fire_Trail: ParticleSystemRenderer
Throw_FireBall/ObjectTransform/p_Fireball_1 Prefabs_VB(Clone)/Mid/Fire_Explo: ParticleSystemRenderer
P_Spear: ProjectileHit";

        internal Dictionary<DatabaseID, GameObject> m_unitBases = new(), m_combatMoves = new(), m_characterProps = new(), m_weapons = new();
        internal readonly Dictionary<DatabaseID, GameObject> projectiles = new();
        internal readonly List<UnitBlueprint> blueprints = new();
        internal readonly List<Faction> factions = new();
        readonly Dictionary<DatabaseID, VoiceBundle> voiceBundles = new()
        {
            [new DatabaseID(-1, 1879740782)] = new() { VocalRef = "Humans/Deep Voice", Entity = DatabaseEntity.New("Deep Voice") },
            [new DatabaseID(-1, 438889502)] = new() { VocalRef = "Humans/High Voice", Entity = DatabaseEntity.New("High Voice") },
        };
        public UnitBlueprint m_unitEditorBlueprint;

        internal LandfallContentDatabase()
        {
            foreach (GameObject go in AssetBundle.Read(new StringReader(prefabs)).Values)
            {
                var item = go.GetComponent<CharacterItem>();
                var table = go.GetComponent<PropItem>() ? m_characterProps : go.GetComponent<SpecialAbility>() ? m_combatMoves
                    : go.GetComponent<Weapon>() ? m_weapons : go.GetComponent<ProjectileHit>() ? projectiles : m_unitBases;
                table.Add(item ? item.Entity.GUID : DatabaseEntity.New().GUID, go);
            }
            var humanoid = m_unitBases.Values.First();
            UnitBlueprint Blueprint(string name, int cost) => new()
            {
                name = name, Entity = DatabaseEntity.New(name), UnitBase = humanoid,
                RightWeapon = m_weapons.Values.First(), useCustomCost = cost > 0, customCost = cost,
            };
            m_unitEditorBlueprint = Blueprint("UnitEditorBlueprint", 0);
            blueprints.Add(m_unitEditorBlueprint);
            var secret = new[] { Blueprint("UNIT_SECRET_KNIGHT", 500), Blueprint("UNIT_SECRET_ARCHER", 1000), Blueprint("UNIT_LEGACY_LEG_DARKP", 3000), Blueprint("UNIT_SECRET_BOMBER", 3001) };
            blueprints.AddRange(secret);
            factions.Add(new Faction { name = "Secret", Entity = DatabaseEntity.New("Secret"), Units = secret });
        }

        public IEnumerable<GameObject> GetCombatMoves() => m_combatMoves.Values;
        public VoiceBundle GetVoiceBundle(DatabaseID id) => voiceBundles.TryGetValue(id, out var v) ? v : null;
    }
}
