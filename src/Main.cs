/*
 * Loads two embedded asset bundles and registers their content with the game before battles use
 * it. A BepInEx plugin starts a coroutine that waits for the game's service locator and save
 * loader, then puts prefabs, sprites, materials and clips into public static fields. It adds items
 * to private dictionaries of the content database by reflection, adds a settings entry and a sound
 * bank category, links UManager's callbacks into GOSLMA's delegates, applies Harmony patches and
 * fills the "Secret" faction with units sorted by cost. Bundle must be loaded before setupsettings
 * runs, because CreateNewAb reads its template from it. A cursor component removes a right-clicked
 * unit, and a Die prefix keeps units holding an Immortality component alive.
 */
using System;
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;
using RedMoonAPI;
using DM;
using Landfall.Modding;
using System.Linq;
using Landfall.TABS.GameMode;
using Valve.Newtonsoft.Json.Linq;
using BepInEx;
using Valve.Newtonsoft.Json;
using System.Collections;
using HarmonyLib;
using MonoMod.Utils;
using BitCode.Debug.Commands;
using Landfall.TABS;
using BitCode.Handlers.SoundBankHandler;
using Landfall.TABS.AI.Actions;
using Unity.Entities;
using MonoMod.RuntimeDetour;
using SLMAcore;
using BitCode.Debug;

namespace OBNETO
{
    /// <summary>
    /// Plugin entry point. The asset fields are public and static, so they can be read without a
    /// Loader instance once the coroutine has filled them.
    /// </summary>
    [BepInPlugin("IntreastingUnits", "IntreastingUnits", "1.0.0")]
    class Loader : BaseUnityPlugin
    {
        /// <summary>
        /// Loaded from the embedded resource "I_U.sds.s". In this class it is only read by
        /// CreateNewAb, for the ability template. Bundle2 ("I_U.tree") supplies every other asset
        /// loaded here.
        /// </summary>
        public static AssetBundle Bundle;
        public static AssetBundle Bundle2;
        /// <summary>
        /// Found by object name among the game's loaded objects, not loaded from a bundle.
        /// </summary>
        public static GameObject GooglyEye;
        public static GameObject NexusSpray;
        public static GameObject UnitImortal;
        public static GameObject LightingEffect;
        public static GameObject Sentry;
        public static GameObject Storm;
        public static GameObject SliceEffect;
        public static GameObject Tree;
        public static GameObject Flamethrower;
        public static GameObject ChestGuyBase;
        /// <summary>
        /// Set from MyModItems.GetInstance() after UManager.Init has run.
        /// </summary>
        public static MyModItems modItems;
        public static GameObject NexusUnlock;
        public static GameObject Blood;
        public static GameObject InfiniteParticle;
        public static GameObject SignOftheVoid;
        public static GameObject JKHat;
        public static GameObject JKVest;
        public static GameObject SPPunch;
        public static GameObject StarPlatinum;
        public static GameObject StormHeraldEffect;
        public static GameObject outlineCube;
        public static GameObject UnAttackableglobal;
        public static GameObject Unkillable;
        public static GameObject UnlockGary;
        public static GameObject UnlockJotaroKujo;
        public static GameObject UnlockDeforester;
        public static GameObject UnlockChestDude;
        public static GameObject ChestProjectilleExplosion;

        public static ISaveLoaderService service;

        public static Sprite garyicon;
        public static Sprite flamethrowericon;
        public static Sprite StormIcon;
        public static Sprite TreeGuyicon;
        public static Sprite ChestGuyicon;
        public static Sprite JotaroKujoIcon;

        public static Material GARYmat;

        /// <summary>
        /// Built in setupsettings. Each VocalRef names the category and sound reference added to
        /// the sound bank there.
        /// </summary>
        public static VoiceBundle Jotarosounds;
        public static VoiceBundle Garysounds;

        public static AudioClip clip2;
        public static AudioClip clip3;
        public static AudioClip Garyclip1;
        public static AudioClip Garyclip2;
        public static AudioClip Garyclip3;
        public static AudioClip ProjectileExplo;

        public static Quaternion offset = new Quaternion(1, 0, 0, 7);

        /// <summary>
        /// The coroutine is started by its method name as a string, so renaming call breaks this
        /// without a compile error.
        /// </summary>
        void Awake()
        {
            StartCoroutine("call");
        }
        /// <summary>
        /// The name must match an embedded manifest resource name exactly, for example "I_U.tree".
        /// Any other name gives a null stream.
        /// </summary>
        public static AssetBundle LoadBundle(string assetBundleName)
        {
            foreach (var item in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
            }

            // The bundle reads its assets from the stream on demand, so the stream stays open.
            var bundleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assetBundleName);
            {
                // AssetBundle.LoadFromStream reads the bundle headers here. Later LoadAsset calls
                // on the returned bundle need the stream to stay open.
                var bundle = AssetBundle.LoadFromStream(bundleStream);
                foreach (var item in bundle.GetAllAssetNames())
                {
                }
                return bundle;
            }
        }
        /// <summary>
        /// Runs as a coroutine so it can wait across frames for game services. Each step depends on
        /// the ones before it, so keep the order unless the dependency is clear.
        /// </summary>
        IEnumerator call()
        {
            Bundle2 = LoadBundle("I_U.tree");

            JKHat = Bundle2.LoadAsset<GameObject>("Assets/CP_MiscJKHAT.prefab");
            JKVest = Bundle2.LoadAsset<GameObject>("Assets/Jotaro Kujo Vest.prefab");
            // Registering the props only needs the content database, so it happens before the
            // waits.
            MakeAbShowinUCAsProp(JKHat, ContentDatabase.Instance().LandfallContentDatabase);
            MakeAbShowinUCAsProp(JKVest, ContentDatabase.Instance().LandfallContentDatabase);

            // setupsettings fetches GlobalSettingsHandler and SoundPlayer through ServiceLocator,
            // so the locator has to exist first.
            yield return new WaitUntil(() => FindObjectOfType<ServiceLocator>() != null);
            yield return new WaitUntil(() => ServiceLocator.GetService<ISaveLoaderService>() != null);

            // A real-time wait that game time scale does not affect, giving the services a short
            // extra delay after they appear.
            yield return new WaitForSecondsRealtime(0.3f);

            // FindObjectsOfTypeAll also returns inactive objects and prefab assets. If several
            // share a name, the last one enumerated wins.
            foreach (var item in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                if (item.gameObject.name == "GooglyEye")
                {
                    GooglyEye = item.gameObject;
                }
                if (item.gameObject.name == "E_Storm_Thor")
                {
                    Storm = item.gameObject;
                }
            }
            Bundle = LoadBundle("I_U.sds.s");
            NexusUnlock = Bundle2.LoadAsset<GameObject>("Assets/NexusUnlock.prefab");
            UnitImortal = Bundle2.LoadAsset<GameObject>("Assets/GARY.prefab");
            InfiniteParticle = Bundle2.LoadAsset<GameObject>("Assets/InfiniteParticle.prefab");
            SignOftheVoid = Bundle2.LoadAsset<GameObject>("Assets/InfiniteParticle.prefab");
            garyicon = Bundle2.LoadAsset<Sprite>("Assets/GARYicon.png");
            flamethrowericon = Bundle2.LoadAsset<Sprite>("Assets/Flame Thrower.png");
            StormIcon = Bundle2.LoadAsset<Sprite>("Assets/Storm Herald.png");
            TreeGuyicon = Bundle2.LoadAsset<Sprite>("Assets/tree.png");
            ChestGuyicon = Bundle2.LoadAsset<Sprite>("Assets/chest guy.png");
            JotaroKujoIcon = Bundle2.LoadAsset<Sprite>("Assets/Jotaro Kujo Unit.png");
            GARYmat = Bundle2.LoadAsset<Material>("Assets/Void.mat");
            SPPunch = Bundle2.LoadAsset<GameObject>("Assets/Glove SPfbx.prefab");
            StarPlatinum = Bundle2.LoadAsset<GameObject>("Assets/Star Platinum.prefab");
            UnlockChestDude = Bundle2.LoadAsset<GameObject>("Assets/Chest Dude Unlock.prefab");
            UnlockDeforester = Bundle2.LoadAsset<GameObject>("Assets/Deforster Unlock.prefab");
            UnlockJotaroKujo = Bundle2.LoadAsset<GameObject>("Assets/Jotaro Unlock 4.prefab");
            UnlockGary = Bundle2.LoadAsset<GameObject>("Assets/GaryUnlock.prefab");
            StormHeraldEffect = Bundle2.LoadAsset<GameObject>("Assets/Storm herald Effects.prefab");

            clip2 = Bundle2.LoadAsset<AudioClip>("Assets/oraora.mp3");
            clip3 = Bundle2.LoadAsset<AudioClip>("Assets/finalora.mp3");
            Garyclip1 = Bundle2.LoadAsset<AudioClip>("Assets/GarySound1.mp3");
            ProjectileExplo = Bundle2.LoadAsset<AudioClip>("Assets/Projectile Destruction.mp3");
            outlineCube = Bundle2.LoadAsset<GameObject>("Assets/Outlined.prefab");
            ChestProjectilleExplosion = Bundle2.LoadAsset<GameObject>("Assets/Projectile Explosion.prefab");

            Garyclip2 = Bundle2.LoadAsset<AudioClip>("Assets/GarySound2.mp3");
            Garyclip3 = Bundle2.LoadAsset<AudioClip>("Assets/GarySound3.mp3");

            SliceEffect = Bundle2.LoadAsset<GameObject>("Assets/E_Slice.prefab");
            Blood = Bundle2.LoadAsset<GameObject>("Assets/Blood.prefab");
            LightingEffect = Bundle2.LoadAsset<GameObject>("Assets/ShockEffect.prefab");
            Sentry = Bundle2.LoadAsset<GameObject>("Assets/FixedSentry.prefab");

            // The chest unit prefab gets the GOSLMA component before it is registered as a unit
            // base.
            GameObject chestGuy = Bundle2.LoadAsset<GameObject>("Assets/ChestGuy.prefab");
            chestGuy.AddComponent<GOSLMA>();

            // Reads the database's private unit-base dictionary and adds to it in place. Add
            // throws if the fixed ID 551721487, -2 is already there, so this runs only once per
            // session.
            Dictionary<DatabaseID, GameObject> unitBases = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_unitBases", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ContentDatabase.Instance().LandfallContentDatabase);
            unitBases.Add(new DatabaseID(551721487, -2), chestGuy);

            ChestGuyBase = chestGuy;

            SLMALoader.GetInstance();


            LandfallContentDatabase LandFallContentData = ContentDatabase.Instance().LandfallContentDatabase;
            // Init receives the same content database that later goes to EditBlueprint and to the
            // delegates below.
            UManager.Init(LandFallContentData);
            modItems = MyModItems.GetInstance();
            
            // Must run after Bundle and the Gary clips are loaded. It reads both, and it also
            // builds the abilities through SetupAbs.
            setupsettings();

            // DontDestroyOnLoad keeps the spawner object, and its component, alive across scene
            // loads.
            GameObject SecretUnlockSpawner = new GameObject("SecretUnlockSpawner");
            DontDestroyOnLoad(SecretUnlockSpawner);
            SecretUnlockSpawner.AddComponent<SecretUnlockSpawnerComp>();
            

            // PatchAll applies every [HarmonyPatch] class in this assembly, including
            // MakeUnitNoDie below.
            new Harmony(UManager.modname).PatchAll();

            Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase> editWeapons = UManager.EditWeapons;
            // Delegate.Combine(a, b) invokes a before b. UManager's handler therefore runs before
            // any handler already on GOSLMA, and it becomes the only handler when the field is
            // null. The four blocks below follow the same pattern.
            GOSLMA.EditWeapons = (GOSLMA.EditWeapons == null) ? editWeapons : (Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase>)Delegate.Combine(editWeapons, GOSLMA.EditWeapons);

            Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase> editClothes = UManager.EditClothes;
            GOSLMA.EditClothes = (GOSLMA.EditClothes == null) ? editClothes : (Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase>)Delegate.Combine(editClothes, GOSLMA.EditClothes);

            Action<GameObject, int, Unit, LandfallContentDatabase> editCombatMoves = UManager.EditCombatMoves;
            GOSLMA.EditCombatMoves = (GOSLMA.EditCombatMoves == null) ? editCombatMoves : (Action<GameObject, int, Unit, LandfallContentDatabase>)Delegate.Combine(editCombatMoves, GOSLMA.EditCombatMoves);

            Action<Unit, LandfallContentDatabase> codeAfterSpawn = UManager.CodeAfterSpawn;
            GOSLMA.CodeAfterSpawn = (GOSLMA.CodeAfterSpawn == null) ? codeAfterSpawn : (Action<Unit, LandfallContentDatabase>)Delegate.Combine(codeAfterSpawn, GOSLMA.CodeAfterSpawn);

            Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase> editProjectiles = UManager.EditProjectiles;
            GOSLMA.EditProjectiles = (GOSLMA.EditProjectiles == null) ? editProjectiles : (Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase>)Delegate.Combine(editProjectiles, GOSLMA.EditProjectiles);

            // FindObjectsOfTypeAll returns blueprint assets in memory as well as those in the
            // scene, so every loaded unit blueprint is passed to EditBlueprint.
            UnitBlueprint[] LandfallFoundBlueprints = Resources.FindObjectsOfTypeAll<UnitBlueprint>();
            for (int i = 0; i < LandfallFoundBlueprints.Length; i++)
            {
                UManager.EditBlueprint(LandfallFoundBlueprints[i], LandFallContentData);
            }

            // Keys are unit costs truncated to int, plus a small offset for repeated costs, so the
            // dictionary can later be sorted by cost.
            Dictionary<double, UnitBlueprint> fac = new Dictionary<double, UnitBlueprint>();

            int z = 1;
            foreach (var u in UManager.ls)
            {
                try
                {
                    // The indexer throws KeyNotFoundException when this cost is not a key yet,
                    // which jumps to the catch. Multiplying by 1 leaves sizeMultiplier unchanged,
                    // so the line only serves as a lookup.
                    fac[(int)u.GetUnitCost(true)].sizeMultiplier *= 1;
                    // A later unit with a cost that is already a key goes in at cost + z / 1000, so
                    // it sorts just after it and before the next cost. For example, two units
                    // costing 500 give keys 500 and 500.001. z is shared by all costs and grows on
                    // every collision, so a third collision at cost 300 would use 300.002.
                    fac.Add((int)u.GetUnitCost(true) + z / 1000.0, u);
                    z++;
                }
                catch (Exception)
                {
                    // The whole Add runs again with the plain cost, which no unit holds yet.
                    fac.Add((int)u.GetUnitCost(true), u);
                }
            }

            // The keys are the costs, so sorting by key puts the Secret faction's units in
            // ascending order of cost. The dictionary's own enumeration order is not defined,
            // which is why this order by is needed.
            var sortedDict = from entry in fac orderby entry.Key select entry;

            // Units in ascending cost order, built from the sorted entries.
            List<UnitBlueprint> units = new List<UnitBlueprint>();

            foreach (KeyValuePair<double, UnitBlueprint> KVP in sortedDict)
            {
                units.Add(KVP.Value);
            }

            ((Faction)((Dictionary<string, Dictionary<string, object>>)SLMALoader.SDic)["factions"]["Secret"]).Units = units.ToArray();

            // Only logs after every step above has completed without throwing.
            Debug.Log("Loaded " + UManager.modname + " Successfully");
            Debug.Log(UManager.modname + "is made in SFT by NorriRo");
            Debug.Log(UManager.modder + "wished you a pleasant trip");
            yield break;
        }
        /// <summary>
        /// Builds two Ability4 items from the template, each placed at the head. The items are
        /// registered twice: in the asset loader's non-streamable assets under the SpecialAbility
        /// entity GUID, and in the combat moves under the CharacterItem GUID.
        /// </summary>
        public static void SetupAbs()
        {
            GameObject ability = CreateNewAb(UnitRig.GearType.Ability4, "Immortality", new DatabaseID(-1, 802699326));
            ability.AddComponent<GoToBodyPart>().targetPart = GoToBodyPart.TargetPart.Head;
            // Only "Immortality" gets an Immortality component. "UnAttackable" gets the
            // Unattackable marker that DontAttackGary looks for.
            ability.AddComponent<Immortality>().SetEnabled(true);
            // The MakeUnitNoDie prefix looks for the Immortality component on this ability.
            Unkillable = ability;
            GameObject ability2 = CreateNewAb(UnitRig.GearType.Ability4, "UnAttackable", new DatabaseID(-1, 27272230));
            ability2.AddComponent<GoToBodyPart>().targetPart = GoToBodyPart.TargetPart.Head;
            ability2.AddComponent<Unattackable>();
            UnAttackableglobal = ability2;

            // The Add calls on this dictionary throw if a fixed GUID is already present, so
            // SetupAbs must run only once.
            Dictionary<DatabaseID, UnityEngine.Object> DictEntities = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ContentDatabase.Instance().AssetLoader);
            DictEntities.Add(ability.GetComponent<SpecialAbility>().Entity.GUID, ability);
            DictEntities.Add(ability2.GetComponent<SpecialAbility>().Entity.GUID, ability2);
            MakeAbShowinUCAsAbb(ability, ContentDatabase.Instance().LandfallContentDatabase);
            MakeAbShowinUCAsAbb(ability2, ContentDatabase.Instance().LandfallContentDatabase);
        }
        /// <summary>
        /// Adds a two-option "Matches Dont End" setting to the handler's bug settings, then adds a
        /// sound category with Jotaro and Gary effects and voice bundles, and finally creates the
        /// abilities.
        /// </summary>
        public static void setupsettings()
        {
            GlobalSettingsHandler globalSettingsHandler = ServiceLocator.GetService<GlobalSettingsHandler>();
            SettingsInstance matchesDontEnd = new SettingsInstance();
            // With MultipleChoice, the options array below supplies the choices, index 0
            // "Disabled" and index 1 "Enabled".
            matchesDontEnd.settingsType = SettingsInstance.SettingsType.MultipleChoice;
            matchesDontEnd.settingName = "Matches Dont End";
            matchesDontEnd.m_settingsKey = "Matches Dont End";
            matchesDontEnd.toolTip = "";
            matchesDontEnd.m_hideSetting = false;
            matchesDontEnd.options = new string[]{
                "Disabled",
                 "Enabled"
             };

            // An array cannot grow, so the private array is copied to a list, extended by one, and
            // written back as a new array.
            SettingsInstance[] bugsSettings = (SettingsInstance[])typeof(GlobalSettingsHandler).GetField("m_bugsSettings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(globalSettingsHandler);

            List<SettingsInstance> bugsSettingsList = bugsSettings.ToList<SettingsInstance>();
            bugsSettingsList.Add(matchesDontEnd);

            typeof(GlobalSettingsHandler).GetField("m_bugsSettings", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(globalSettingsHandler, bugsSettingsList.ToArray());


            Dictionary<string, SettingsInstance> settingsDict = (Dictionary<string, SettingsInstance>)typeof(GlobalSettingsHandler).GetField("m_settingsDict", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(globalSettingsHandler);

            // settingsDict.Add throws if the key is already there, so this method must run only
            // once per handler.
            settingsDict.Add(matchesDontEnd.m_settingsKey, matchesDontEnd);

            typeof(GlobalSettingsHandler).GetField("m_settingsDict", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(globalSettingsHandler, settingsDict);



            // Builds the "Intreasting Units" category from scratch and appends it to the sound
            // bank's existing categories.
            SoundPlayer SP = ServiceLocator.GetService<SoundPlayer>();
            SoundBank SB = SP.soundBank;
            SoundBankCategory[] m_CategoryGet = SB.Categories;
            SoundBankCategory s = new SoundBankCategory();
            s.categoryName = "Intreasting Units";
            s.maxDistanceMultiplier = 1;
            s.minDistanceMultiplier = 1;
            // Plays every sound in this category at 0.4 of its own volume.
            s.volumeMultiplier = 0.4f;
            s.pitchMultiplier = 1;
            // Reuses the mixer group of the existing category at index 1, so the bank needs at
            // least two categories or this throws.
            s.categoryMixerGroup = m_CategoryGet[1].categoryMixerGroup;
            SoundEffectInstance SS = new SoundEffectInstance();
            SS.category = new SoundBackSettings() { maxDistanceMultiplier = 1, minDistanceMultiplier = 1, volumeMultiplier = 1, pitchMultiplier = 1 };
            SS.cooldown = 0.2f;
            SS.lengthInMeasures = 0;
            SS.maxInstanceBehaviour = SoundEffectInstance.MaxInstanceBehaviour.PlayNormally;
            SS.maxInstances = 10;
            SS.minDistance = 1;
            SS.pitch = new Vector2(1, 1);
            SS.volume = new Vector2(1, 1);
            SS.priority = 128;
            // Category "Intreasting Units" plus this soundRef gives "Intreasting Units/Jotaro
            // Kujo", the string used as VocalRef below.
            SS.soundRef = "Jotaro Kujo";
            SoundEffectVariations SV = new SoundEffectVariations();
            SV.materialType = SoundEffectVariations.MaterialType.Default;
            SV.clips = new AudioClip[] { Bundle2.LoadAsset<AudioClip>("Assets/JKS1.mp3") };
            SS.clipTypes = new SoundEffectVariations[] { SV };
            s.soundEffects = new SoundEffectInstance[] { SS };

            List<SoundBankCategory> soundBank = m_CategoryGet.ToList<SoundBankCategory>();
            soundBank.Add(s);
            // Writes the category list back. After the Gary effect is added to the category, the
            // list is written again.
            SB.Categories = soundBank.ToArray();

            Jotarosounds = new VoiceBundle();
            Jotarosounds.DeathRef = "";
            Jotarosounds.VocalRef = "Intreasting Units/Jotaro Kujo";
            DatabaseEntity com = new DatabaseEntity(Landfall.TABS.Workshop.WorkshopContentType.OutfitProp);
            com.GenerateNewID();
            com.Name = "Jotaro Sound";
            Jotarosounds.Entity = com;

            SoundEffectInstance SS2 = new SoundEffectInstance();
            SS2.category = new SoundBackSettings() { maxDistanceMultiplier = 1, minDistanceMultiplier = 1, volumeMultiplier = 0.3f, pitchMultiplier = 1 };
            SS2.cooldown = 0.2f;
            SS2.lengthInMeasures = 0;
            SS2.maxInstanceBehaviour = SoundEffectInstance.MaxInstanceBehaviour.PlayNormally;
            SS2.maxInstances = 10;
            SS2.minDistance = 1;
            SS2.pitch = new Vector2(1, 1);
            SS2.volume = new Vector2(1, 1);
            SS2.priority = 128;
            SS2.soundRef = "Gary";
            SoundEffectVariations SV2 = new SoundEffectVariations();
            SV2.materialType = SoundEffectVariations.MaterialType.Default;
            // One variation set with two clips, for the Gary voice.
            SV2.clips = new AudioClip[] { Garyclip1, Garyclip2 };
            SS2.clipTypes = new SoundEffectVariations[] { SV2 };
            // Replaces the one-effect array set above, so the category holds both the Jotaro and
            // the Gary effects.
            s.soundEffects = new SoundEffectInstance[] { SS, SS2 };

            SB.Categories = soundBank.ToArray();

            Garysounds = new VoiceBundle();
            Garysounds.DeathRef = "";
            Garysounds.VocalRef = "Intreasting Units/Gary";
            DatabaseEntity com2 = new DatabaseEntity(Landfall.TABS.Workshop.WorkshopContentType.OutfitProp);
            com2.GenerateNewID();
            com2.Name = "Gary Sound";
            Garysounds.Entity = com2;

            // Runs last because CreateNewAb needs Bundle, which is loaded before setupsettings is
            // called.
            SetupAbs();
        }
        /// <summary>
        /// Instantiates a copy of the template so the bundle asset itself is not changed. Destroy
        /// takes effect at the end of the frame. HideAndDontSave hides the copy from the hierarchy
        /// and keeps it out of scene saves and unloads. The private gear type is set by reflection,
        /// and name and GUID are set on the item's entity.
        /// </summary>
        public static GameObject CreateNewAb(UnitRig.GearType gt, string name, DatabaseID id)
        {
            GameObject move = Instantiate(Bundle.LoadAsset<GameObject>("Assets/move_RandomAbility.prefab"));
            Destroy(move.GetComponent<BoxCollider>());
            Destroy(move.GetComponent<MeshFilter>());
            move.hideFlags = HideFlags.HideAndDontSave;
            move.name = name;
            CharacterItem CharItem = move.GetComponent<CharacterItem>();
            typeof(CharacterItem).GetField("m_gearType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(CharItem, gt);
            CharItem.Entity.Name = name;
            CharItem.Entity.GUID = id;
            return move;
        }
        /// <summary>
        /// Registers the object as a combat move under its CharacterItem GUID. A repeated GUID
        /// makes Add throw. The write-back stores the same dictionary instance that Add has already
        /// changed. The prop and weapon variants below work the same way with m_characterProps and
        /// m_weapons.
        /// </summary>
        public static void MakeAbShowinUCAsAbb(GameObject move, LandfallContentDatabase landfallContentDatabase)
        {
            Dictionary<DatabaseID, GameObject> objdict = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_combatMoves", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            objdict.Add(move.GetComponent<CharacterItem>().Entity.GUID, move);
            typeof(LandfallContentDatabase).GetField("m_combatMoves", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, objdict);
        }
        public static void MakeAbShowinUCAsProp(GameObject prop, LandfallContentDatabase landfallContentDatabase)
        {
            Dictionary<DatabaseID, GameObject> objdict = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_characterProps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            objdict.Add(prop.GetComponent<CharacterItem>().Entity.GUID, prop);
            typeof(LandfallContentDatabase).GetField("m_characterProps", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, objdict);
        }
        public static void MakeAbShowinUCAsWeapon(GameObject prop, LandfallContentDatabase landfallContentDatabase)
        {
            Dictionary<DatabaseID, GameObject> objdict = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            objdict.Add(prop.GetComponent<CharacterItem>().Entity.GUID, prop);
            typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, objdict);
        }
        public static void MakeAbShowinUCAsWCopyWeapon(GameObject prop, string name, int ID, int modid, LandfallContentDatabase landfallContentDatabase)
        {
            // Destroy is deferred until the end of the frame, so the old item is still on the prop;
            // the new GUID is read from cc.
            Destroy(prop.GetComponent<WeaponItem>());
            // A fresh WeaponItem gets its own OutfitProp entity and the Weapon gear type by
            // reflection, before Name and GUID are set on that entity.
            WeaponItem cc = prop.AddComponent<WeaponItem>();
            typeof(CharacterItem).GetField("m_entity", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cc, new DatabaseEntity(Landfall.TABS.Workshop.WorkshopContentType.OutfitProp));
            typeof(CharacterItem).GetField("m_gearType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cc, UnitRig.GearType.Weapon);
            cc.Entity.Name = name;
            // The weapon is registered under DatabaseID(ID, modid), not under any ID the prop
            // carried before.
            cc.Entity.GUID = new DatabaseID(ID, modid);
            Dictionary<DatabaseID, GameObject> objdict = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            objdict.Add(cc.Entity.GUID, prop);
            typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, objdict);
        }
    }
    /// <summary>
    /// Lets the player remove this unit during placement by right-clicking it. The unit field is
    /// not set here and must be assigned before a right-click reaches Update.
    /// </summary>
    public class MakeGaryRemovableByCursor : MonoBehaviour
    {
        public GameObject Gary;
        public Unit unit;
        public Landfall.TABS.UnitPlacement.PlacementCursor PC;

        void Awake()
        {
            Gary = this.gameObject;
            // GameObject.Find returns null when no object named "Cursor" is active, and
            // GetComponent then throws.
            PC = GameObject.Find("Cursor").GetComponent<Landfall.TABS.UnitPlacement.PlacementCursor>();
        }
        void Update()
        {
            if (Input.GetMouseButtonDown(1))
            {
                // The hovered object is read again by reflection on every right-click, so it
                // follows the cursor's current target.
                if (typeof(Landfall.TABS.UnitPlacement.PlacementCursor).GetField("m_hoveredGameObject", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PC) != null)
                {
                    // GetValue returns object, so this is a reference comparison, not Unity's
                    // overloaded GameObject equality.
                    if (typeof(Landfall.TABS.UnitPlacement.PlacementCursor).GetField("m_hoveredGameObject", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PC) == Gary)
                    {
                        Entity entity = unit.GetComponent<GameObjectEntity>().Entity;
                        // Removes the unit's ECS entity from the team system first, then tells the
                        // current game mode that the unit was removed from its team.
                        World.Active.GetOrCreateManager<Landfall.TABS.AI.Systems.TeamSystem>().RemoveEntity(entity, unit.Team, unit);
                        ServiceLocator.GetService<Landfall.TABS.GameMode.GameModeService>().CurrentGameMode.OnUnitRemoved(unit, unit.Team);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Harmony prefix on HealthHandler.Die(Unit), applied by the PatchAll call in Loader.call.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "Die", new [] {typeof(Unit)})]
    public class MakeUnitNoDie
    {
        // GetComponentInChildren searches the whole unit from its root, so an Immortality
        // component on any active child, such as the head-mounted ability, counts. Returning false
        // skips the original Die and leaves __result true. Returning true runs the original, whose
        // return value replaces the __result set here.
        static bool Prefix(HealthHandler __instance, Unit damager, ref bool __result)
        {
            if (__instance.transform.root.gameObject.GetComponentInChildren<Immortality>())
            {
                __result = true;
                return false;
            }
            else
            {
                __result = true;
                return true;
            }
        }
    }
}
