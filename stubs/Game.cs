// Stand-in for the battle game that loads the plug-in (namespaces Landfall.*, DM, TFBGames and its global types):
// its services, game mode, units with one stand-in body, health, weapons, teams and curtains. Written from the
// plug-in's calls; the game's content is in GameContent.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DM;
using Landfall.TABS.AI.Systems;
using Landfall.TABS.GameMode;
using Landfall.TABS.Workshop;
using TFBGames;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Events;

public enum DamageType { Default, Blunt }

/// <summary>Destroys its object once the seconds have run out (scaled time).</summary>
public class RemoveAfterSeconds : MonoBehaviour
{
    public float seconds;
    void Update() { if ((seconds -= Time.deltaTime) <= 0) Destroy(gameObject); }
}

namespace TFBGames
{
    public interface IHighlight
    {
        void BeginHighlight();
        void SetHighlightColor(Color color);
    }

    /// <summary>The unit's outline: what SetHighlight last showed.</summary>
    public class Highlighter : IHighlight
    {
        public bool highlighted;
        public Color color;
        public void BeginHighlight() => highlighted = true;
        public void SetHighlightColor(Color color) => this.color = color;
    }

    [Serializable]
    public class AudioPathData
    {
        public string category, soundRef;
        public float volume, pitch;
        public AudioPathData(string category, string soundRef, float volume, float pitch)
        {
            this.category = category; this.soundRef = soundRef; this.volume = volume; this.pitch = pitch;
        }
    }
}

namespace Landfall.TABS.Workshop
{
    public enum WorkshopContentType { OutfitProp, Weapon }
}

namespace Landfall.TABS.UnitEditor
{
    /// <summary>Carried by the game's combat moves.</summary>
    public class SpecialAbility : Landfall.TABS.SpecialAbility { }
}

namespace Landfall.TABS.UnitPlacement
{
    public class PlacementCursor : MonoBehaviour
    {
        private GameObject m_hoveredGameObject;
    }
}

namespace Landfall.TABS.AI.Systems
{
    /// <summary>The spawned units by team.</summary>
    public class TeamSystem
    {
        readonly Dictionary<Team, List<Unit>> units = new() { [Team.Red] = new(), [Team.Blue] = new() };
        internal void Add(Unit unit) => units[unit.Team].Add(unit);
        public List<Unit> GetTeamUnits(Team team) => units[team].Where(u => u != null).ToList();
        public void RemoveEntity(Entity entity, Team team, Unit unit) => units[team].Remove(unit);
    }
}

namespace Landfall.TABS.GameMode
{
    public class GameModeService
    {
        public BaseGameMode CurrentGameMode { get; internal set; }
    }

    public class TaskSequence
    {
        internal readonly Func<IEnumerator> task;
        public TaskSequence(Func<IEnumerator> task) { this.task = task; }
    }

    public class TaskSequencer
    {
        internal readonly List<TaskSequence> tasks = new();
        public void AddTask(TaskSequence task) => tasks.Add(task);
    }

    public class LocalizeText
    {
        public string LocaleID { get; set; } = "";
    }

    public class VerticalCurtainController
    {
        internal readonly LocalizeText m_topText = new();
        internal readonly TMPro.TMP_Text m_topSubText = new();
        public bool AreCurtainsClosed { get; private set; }
        public void OpenCurtains() => AreCurtainsClosed = false;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PeekCurtains() => AreCurtainsClosed = true;
    }

    /// <summary>Decides the winner when a team has no living unit left.</summary>
    public class WinConditionPropagator
    {
        internal BaseGameMode mode;
        public void OnUnitDied(Unit unit)
        {
            var teams = World.Active.GetOrCreateManager<TeamSystem>();
            foreach (var team in new[] { Team.Red, Team.Blue })
            {
                var units = teams.GetTeamUnits(team);
                if (units.Count > 0 && units.All(u => u.data.Dead)) mode.DecideWinner(team == Team.Red ? Team.Blue : Team.Red, "");
            }
        }
    }

    /// <summary>The game mode. Host side: EnterPlacementState/EnterBattleState run the tasks of the matching
    /// sequencer as coroutines and tell every live GameStateListener.</summary>
    public class BaseGameMode : MonoBehaviour
    {
        private TaskSequencer m_enterBattleStateSequencer = new();
        private TaskSequencer m_enterPlacementStateSequencer = new();
        public VerticalCurtainController CurtainController { get; } = new();
        public WinConditionPropagator WinConditionPropagator { get; } = new();

        void Awake() => WinConditionPropagator.mode = this;

        public void DecideWinner(Team winner, string text)
        {
            CurtainController.m_topText.LocaleID = winner == Team.Red ? "LABEL_RED_VICTORY" : "LABEL_BLUE_VICTORY";
            CurtainController.m_topSubText.text = text;
            CurtainController.PeekCurtains();
        }

        /// <summary>The game's hook for those who listen for the result; nothing listens in the stand-in.</summary>
        public void OnWinnerDecided(Team winner, string text) { }

        public void OnUnitRemoved(Unit unit, Team team) => Destroy(unit.gameObject);

        public void EnterPlacementState() => Enter(m_enterPlacementStateSequencer, l => l.OnEnterPlacementState());
        public void EnterBattleState() => Enter(m_enterBattleStateSequencer, l => l.OnEnterBattleState());

        void Enter(TaskSequencer sequencer, Action<Landfall.TABS.GameStateListener> tell)
        {
            var tasks = sequencer.tasks.ToArray();
            sequencer.tasks.Clear();
            foreach (var t in tasks) StartCoroutine(t.task());
            foreach (var l in FindObjectsOfType<Landfall.TABS.GameStateListener>())
            {
                try { tell(l); }
                catch (Exception e) { UnityEngine.Debug.Log(e); }
            }
        }
    }
}

namespace Landfall.TABS
{
    public enum Team { Red = 0, Blue = 1 }

    public abstract class GameStateListener : MonoBehaviour
    {
        public virtual void OnEnterNewScene() { }
        public abstract void OnEnterPlacementState();
        public abstract void OnEnterBattleState();
    }

    public interface ISaveLoaderService { }
    class SaveLoaderService : ISaveLoaderService { }

    /// <summary>A scene component: when it awakes it creates and registers the game's services.</summary>
    public class ServiceLocator : MonoBehaviour
    {
        static readonly Dictionary<Type, object> services = new();

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            services[typeof(GameModeService)] = new GameModeService { CurrentGameMode = gameObject.AddComponent<BaseGameMode>() };
            services[typeof(GlobalSettingsHandler)] = new GlobalSettingsHandler();
            services[typeof(SoundPlayer)] = new SoundPlayer();
            services[typeof(ISaveLoaderService)] = new SaveLoaderService();
        }

        public static T GetService<T>() => services.TryGetValue(typeof(T), out var s) ? (T)s : default;
    }

    public class SettingsInstance
    {
        public enum SettingsType { MultipleChoice }
        public SettingsType settingsType;
        public string settingName, m_settingsKey, toolTip;
        public bool m_hideSetting;
        public string[] options;
        public int currentValue;
    }

    public class GlobalSettingsHandler
    {
        private SettingsInstance[] m_bugsSettings = new SettingsInstance[0];
        private Dictionary<string, SettingsInstance> m_settingsDict = new();
        public SettingsInstance GetSettingsInstance(string key) => m_settingsDict.TryGetValue(key, out var s) ? s : null;
    }

    public class SoundBackSettings
    {
        public float maxDistanceMultiplier, minDistanceMultiplier, volumeMultiplier, pitchMultiplier;
    }

    public class SoundEffectVariations
    {
        public enum MaterialType { Default }
        public MaterialType materialType;
        public AudioClip[] clips;
    }

    public class SoundEffectInstance
    {
        public enum MaxInstanceBehaviour { PlayNormally }
        public SoundBackSettings category;
        public SoundEffectVariations[] clipTypes;
        public float cooldown, lengthInMeasures, minDistance;
        public MaxInstanceBehaviour maxInstanceBehaviour;
        public int maxInstances, priority;
        public Vector2 pitch, volume;
        public string soundRef;
    }

    public class SoundBankCategory
    {
        public string categoryName;
        public object categoryMixerGroup;
        public float maxDistanceMultiplier, minDistanceMultiplier, volumeMultiplier, pitchMultiplier;
        public SoundEffectInstance[] soundEffects;
    }

    public class SoundBank
    {
        public SoundBankCategory[] Categories;
    }

    public class SoundPlayer
    {
        public SoundBank soundBank = new()
        {
            Categories = new[] { "Default", "Effects" }.Select(n => new SoundBankCategory { categoryName = n, categoryMixerGroup = n }).ToArray(),
        };
    }

    public class VoiceBundle
    {
        public string VocalRef, DeathRef;
        public DatabaseEntity Entity;
    }

    public class Faction : UnityEngine.Object
    {
        public DatabaseEntity Entity;
        public UnitBlueprint[] Units = new UnitBlueprint[0];
    }

    [Serializable]
    public class PropItemData
    {
        public int[] m_colors = new int[0];
        public bool[] m_isTeamColor = new bool[0];
    }

    public class CharacterItem : MonoBehaviour
    {
        private DatabaseEntity m_entity = DatabaseEntity.New();
        private UnitRig.GearType m_gearType;
        public DatabaseEntity Entity => m_entity;
    }
    public class PropItem : CharacterItem { }
    public class WeaponItem : CharacterItem { }
    public class SpecialAbility : CharacterItem { }

    public class UnitRig : MonoBehaviour
    {
        public enum GearType { Weapon, MeleeRightHand, Ability4 }
        public Transform[] boneTransforms = new Transform[0];
    }

    public class GoToBodyPart : MonoBehaviour
    {
        public enum TargetPart { Head }
        public TargetPart targetPart;
    }

    public class Weapon : MonoBehaviour { }
    public class MeleeWeapon : Weapon
    {
        public float curveForce, maxRange;
        public UnityEvent swingEvent = new();
    }
    public class RangeWeapon : Weapon
    {
        public UnityEvent shootEvent = new();
    }
    public class CollisionWeapon : MonoBehaviour { public float impactMultiplier; }
    public class WeaponForceAnimation : MonoBehaviour { }
    public class Cost : MonoBehaviour { }
    public class Counter : MonoBehaviour { }
    public class ProjectileHit : MonoBehaviour { }
    public class Wings : MonoBehaviour { public float flightForce; }
    public class BlockMove : MonoBehaviour
    {
        public bool stopProjectile, destoryProjectile;
        public float blockMoveImpulse, blockPower;
    }

    /// <summary>Fires its event when told to (the game's timed relay).</summary>
    public class DelayEvent : MonoBehaviour
    {
        public UnityEvent delayedEvent = new();
        public void Go() => delayedEvent.Invoke();
    }

    /// <summary>Plays a canned animation in the game; there is nothing to play here.</summary>
    public class CodeAnimation : MonoBehaviour { public void PlayIn() { } }

    public class StepHandler : MonoBehaviour { public float multiplier = 1f; }
    public class AnimationHandler : MonoBehaviour { public float multiplier = 1f; }
    public class HoldingHandler : MonoBehaviour { public void LetGoOfAll() { } }
    public class GooglyEye : MonoBehaviour { public void Die() => enabled = false; }

    public class DataHandler : MonoBehaviour
    {
        public Unit unit;
        public bool Dead;
        public float health, maxHealth, muscleControl = 1f, ragdollControl = 1f;
        public Transform head, torso, hip, leftArm, rightArm, leftHand, rightHand, legLeft, legRight, footLeft, footRight;
        public Rigidbody mainRig, targetMainRig;
        public DataHandler targetData;
        public HealthHandler healthHandler;
        public WeaponHandler weaponHandler;
    }

    public class HealthHandler : MonoBehaviour
    {
        public void TakeDamage(float damage, Vector3 direction, Unit damager, DamageType damageType)
        {
            var data = GetComponent<DataHandler>();
            if (data.Dead) return;
            data.health -= damage;
            if (data.health <= 0) Die(damager);
        }

        /// <summary>Marks the unit dead and tells the game mode's win condition.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Die(Unit damager)
        {
            var data = GetComponent<DataHandler>();
            if (data.Dead) return false;
            data.Dead = true;
            ServiceLocator.GetService<GameModeService>().CurrentGameMode.WinConditionPropagator.OnUnitDied(data.unit);
            return true;
        }
    }

    public class WeaponHandler : MonoBehaviour
    {
        public enum ForceWeapon { Right, Left }
        public Weapon rightWeapon, leftWeapon;

        /// <summary>What the game's AI calls for a hit: the weapon swings (or shoots) and the target's unit takes
        /// 10 damage times the attacker's damage multiplier.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Attack(Vector3 position, Rigidbody targetRig, Vector3 forceDirection, ForceWeapon forceWeapon)
        {
            var weapon = forceWeapon == ForceWeapon.Left ? leftWeapon : rightWeapon;
            if (weapon is MeleeWeapon melee) melee.swingEvent.Invoke();
            if (weapon is RangeWeapon range) range.shootEvent.Invoke();
            var target = targetRig == null ? null : targetRig.transform.root.GetComponentInChildren<Unit>();
            var me = GetComponent<Unit>();
            if (target != null) target.data.healthHandler.TakeDamage(10f * me.unitBlueprint.damageMultiplier, forceDirection, me, DamageType.Default);
        }
    }

    public class Unit : MonoBehaviour
    {
        public DataHandler data;
        public Team Team;
        public UnitBlueprint unitBlueprint;
        public HoldingHandler holdingHandler;
        public Transform Head;
        public bool IsFrozen { get; private set; }
        private IHighlight m_highlighter = new Highlighter();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetHighlight(Color highlightColor)
        {
            m_highlighter.BeginHighlight();
            m_highlighter.SetHighlightColor(highlightColor);
        }

        public void FreezeBody() => IsFrozen = true;
        public void UnfreezeBody() => IsFrozen = false;

        /// <summary>A living unit targets the nearest living enemy.</summary>
        void Update()
        {
            if (data.Dead) return;
            var enemies = World.Active.GetOrCreateManager<TeamSystem>().GetTeamUnits(Team == Team.Red ? Team.Blue : Team.Red);
            var target = enemies.Where(u => !u.data.Dead)
                .OrderBy(u => Vector3.Distance(u.data.mainRig.transform.position, data.mainRig.transform.position)).FirstOrDefault();
            data.targetData = target?.data;
            data.targetMainRig = target?.data.mainRig;
        }
    }

    public class UnitBlueprint : UnityEngine.Object
    {
        public DatabaseEntity Entity { get; internal set; }
        public GameObject UnitBase { get; set; }
        public GameObject RightWeapon { get; set; }
        public GameObject LeftWeapon { get; set; }
        public GameObject[] m_props { get; set; } = new GameObject[0];
        public PropItemData[] m_propData = new PropItemData[0];
        internal GameObject[] moves = new GameObject[0];
        public VoiceBundle voiceBundle;
        private AudioPathData vocalPathData;
        public float VoicePitch { get; set; } = 1f;
        public float health = 100f;
        public float healthMultiplier { get; set; } = 1f;
        public float damageMultiplier { get; set; } = 1f;
        public float attackSpeedMultiplier { get; set; } = 1f;
        public float balanceMultiplier = 1f, balanceForceMultiplier = 1f, massMultiplier = 1f, sizeMultiplier = 1f,
            minSizeRandom = 1f, movementSpeedMuiltiplier = 1f, turnSpeed = 1f;
        public bool holdinigWithTwoHands, useCustomCost;
        internal int customCost;

        public uint GetUnitCost(bool includeTeamCost) => useCustomCost ? (uint)customCost : 0;

        static readonly (string name, float x, float y)[] parts =
        {
            ("Hip", 0, 1f), ("Torso", 0, 1.5f), ("Head", 0, 2.2f), ("Arm_Left", -0.4f, 1.7f), ("Hand_Left", -0.6f, 1.2f),
            ("Arm_Right", 0.4f, 1.7f), ("Hand_Right", 0.6f, 1.2f), ("Leg_Left", -0.2f, 0.5f), ("Foot_Left", -0.2f, 0),
            ("Leg_Right", 0.2f, 0.5f), ("Foot_Right", 0.2f, 0),
        };
        static readonly (string bone, string part)[] bones =
        {
            ("M_Torso", "Torso"), ("M_Head", "Head"), ("M_Arm_Left", "Arm_Left"), ("M_Elbow_Left", "Hand_Left"),
            ("M_Arm_Right", "Arm_Right"), ("M_Elbow_Right", "Hand_Right"),
        };

        static Transform Child(Transform parent, string name, Vector3 at)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = at;
            return t;
        }

        /// <summary>Host side: spawns a unit as the game does (base, stand-in body, health, weapons, props, moves).</summary>
        public Unit Spawn(Vector3 position, Quaternion rotation, Team team)
        {
            var root = Instantiate(UnitBase);
            root.transform.position = position;
            root.transform.rotation = rotation;
            var rigidbodies = Child(root.transform, "Rigidbodies", Vector3.zero);
            Child(Child(rigidbodies, "Mesh", Vector3.zero), "Armature", Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
            var body = parts.ToDictionary(p => p.name, p => Child(rigidbodies, p.name, new Vector3(p.x, p.y, 0)));
            foreach (var t in body.Values) t.gameObject.AddComponent<Rigidbody>();
            Child(body["Head"], "GooglyEye", Vector3.zero).gameObject.AddComponent<GooglyEye>();

            var unit = root.AddComponent<Unit>();
            var data = unit.data = root.AddComponent<DataHandler>();
            data.unit = unit;
            unit.Team = team;
            unit.unitBlueprint = this;
            unit.Head = data.head = body["Head"];
            (data.torso, data.hip, data.leftArm, data.rightArm) = (body["Torso"], body["Hip"], body["Arm_Left"], body["Arm_Right"]);
            (data.leftHand, data.rightHand, data.legLeft, data.legRight) = (body["Hand_Left"], body["Hand_Right"], body["Leg_Left"], body["Leg_Right"]);
            (data.footLeft, data.footRight) = (body["Foot_Left"], body["Foot_Right"]);
            data.mainRig = data.torso.GetComponent<Rigidbody>();
            data.healthHandler = root.AddComponent<HealthHandler>();
            data.weaponHandler = root.AddComponent<WeaponHandler>();
            root.AddComponent<StepHandler>();
            root.AddComponent<AnimationHandler>();
            unit.holdingHandler = root.AddComponent<HoldingHandler>();
            root.AddComponent<UnitRig>().boneTransforms = bones.Select(b => Child(body[b.part], b.bone, Vector3.zero)).ToArray();
            var teams = World.Active.GetOrCreateManager<TeamSystem>();
            root.AddComponent<GameObjectEntity>().Entity = new Entity { Index = teams.GetTeamUnits(Team.Red).Count + teams.GetTeamUnits(Team.Blue).Count };
            teams.Add(unit);

            data.health = data.maxHealth = health;
            if (RightWeapon != null) data.weaponHandler.rightWeapon = Instantiate(RightWeapon, data.rightHand).GetComponent<Weapon>();
            if (LeftWeapon != null) data.weaponHandler.leftWeapon = Instantiate(LeftWeapon, data.leftHand).GetComponent<Weapon>();
            foreach (var prop in m_props) if (prop != null) Instantiate(prop, data.hip);
            foreach (var move in moves) if (move != null) Instantiate(move, root.transform);
            return unit;
        }
    }
}
