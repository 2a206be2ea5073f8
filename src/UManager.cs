/*
 * Static hooks that build and customise a mod's units and weapons. Init creates four units from
 * the unit-editor blueprint, appends them to a copy of the "Secret" faction's unit list, loads two
 * weapon prefabs from an asset bundle and registers objects in a pool. EditBlueprint picks a
 * blueprint by its entity name and sets its cost, unlock key, voice, weapons, props and moves.
 * CodeAfterSpawn picks spawned units the same way and attaches runtime components, and EditWeapons
 * adds a FlameThrower component to spawned flame-thrower clones. EditBlueprint reads the "Sigma"
 * pool entry and Loader.Flamethrower, and both are filled in Init, so Init has to run first.
 */
using Landfall.Modding;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.GameManagement;
using Landfall.TABS.GameMode;
using Landfall.TABS.Workshop;
using MonoMod.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TABSAudio;
using UnityEngine;
using UnityEngine.Events;
using TABS.Stats;
using Landfall.Network;
using System.Reflection.Emit;
using Landfall.TABS.Multiplayer;
using Landfall.TABS.Input;
using Landfall.TABS.GameState;
using Landfall.TABS.GameplayEvents;
using System.Reflection;
using DM;
using Landfall.TABS.AI.Movement;
namespace OBNETO;
/// <summary>
/// Register zone for changes
/// </summary>
public static class UManager
{
    /// <summary>
    /// Holds the prefab that LoadWeapon returns for the small tree asset in Init. It stays null
    /// until Init runs.
    /// </summary>
    public static GameObject weapon;
    public static GameObject spray;

    public static void SetRiders(UnitBlueprint me, UnitBlueprint[] riders)
    {

    }

    /// <summary>
    /// Each of the four names has its own if block, so a blueprint that matches none of them is
    /// returned unchanged. The blocks that build voice data all follow the same step: pick a voice
    /// bundle, then write the private vocalPathData.
    /// </summary>
    public static void EditBlueprint(UnitBlueprint unit, LandfallContentDatabase db)
    {
        if(unit.Entity.Name == "Deforester")
        {
            SLMATool.UnitCost(unit, 1000);
            unit.Entity.SetUnlockKey("UNIT_DEFORESTER");
            unit.VoicePitch = 0.9889f;
            // vocalPathData is private, so it is set by reflection. Its first two parts come from
            // splitting VocalRef at '/', so "A/B/C" gives "A" and "B". A VocalRef without any '/'
            // throws at index [1].
            unit.voiceBundle = db.GetVoiceBundle(new DatabaseID(-1, 1879740782));
            typeof(UnitBlueprint).GetField("vocalPathData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(unit, new TFBGames.AudioPathData(unit.voiceBundle.VocalRef.Split('/')[0], unit.voiceBundle.VocalRef.Split('/')[1], 1f, 1f));
            unit.RightWeapon = Loader.Flamethrower;
                unit.holdinigWithTwoHands = true;
            unit.m_props = new GameObject[]
            {
                (GameObject)SLMALoader.SDic["clothes"]["BulletProofVest006"],
                (GameObject)SLMALoader.SDic["clothes"]["Western_pants001"],
                (GameObject)SLMALoader.SDic["clothes"]["evil_cleric_shirt001"],
                (GameObject)SLMALoader.SDic["clothes"]["KevlarHelmet001Goggles"],
                (GameObject)SLMALoader.SDic["clothes"]["Western_gloves001"],
                (GameObject)SLMALoader.SDic["clothes"]["VigilanteBoots001"],

            };
        }
        if(unit.Entity.Name == "Chest Dude")
        {
            SLMATool.UnitCost(unit, 4000);
            unit.turnSpeed = 7f;
            unit.Entity.SetUnlockKey("UNIT_CHEST_DUDE");
            FhpSLib.HelpLibrary.SetMoves(
                unit, new GameObject[] 
                { 
                    (GameObject)SLMALoader.SDic["moves"]["Hover"]
                });
            unit.movementSpeedMuiltiplier = 0f;
            unit.m_props = new GameObject[]
            {
                (GameObject)SLMALoader.SDic["clothes"]["ottomanian_scarf001"],
                (GameObject)SLMALoader.SDic["clothes"]["Ottomanian_hat001"],
                (GameObject)SLMALoader.SDic["clothes"]["ottomanian_Shirt001"]
            };
            // The entries follow the order of m_props above. The scarf gets colour index 40 with
            // team colour off, because a new bool[1] starts as false. The hat and the shirt keep
            // default data.
            unit.m_propData = new PropItemData[]
            {
                new PropItemData{m_colors = new int[1]{40}, m_isTeamColor = new bool[1]}, new PropItemData(), new PropItemData()
            };
            unit.UnitBase = Loader.ChestGuyBase;
            unit.voiceBundle = db.GetVoiceBundle(new DatabaseID(-1, 438889502));
            unit.VoicePitch = 1.1739f;
            typeof(UnitBlueprint).GetField("vocalPathData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(unit, new TFBGames.AudioPathData(unit.voiceBundle.VocalRef.Split('/')[0], unit.voiceBundle.VocalRef.Split('/')[1], 1f, 1f));
        }
        if(unit.Entity.Name == "GARY")
        {
            unit.Entity.SetUnlockKey("UNIT_GARY");
            // The cost is copied from another blueprint's GetUnitCost(true), and the int cast
            // truncates it, so 1234.9 becomes 1234.
            SLMATool.UnitCost(unit, (int)((UnitBlueprint)SLMALoader.SDic["blueprints"]["UNIT_LEGACY_LEG_DARKP"]).GetUnitCost(true));
            unit.useCustomCost = true;
            // Returns the object that Init registered under "Sigma", which was built from the
            // Humanoid base.
            unit.UnitBase = SLMA.UPool.MyPool.GetObject("Sigma");
            unit.health = float.MaxValue;
            unit.damageMultiplier = float.MaxValue;
            // Both values are multiplied rather than replaced, so a starting size of 1 becomes
            // 1.1.
            unit.sizeMultiplier *= 1.1f;
            unit.minSizeRandom *= 1.1f;

            unit.holdinigWithTwoHands = true;
            unit.RightWeapon = (GameObject)SLMALoader.SDic["weapons"]["FistReferencePeasant"];
            // Both hands point at the same fist prefab reference.
            unit.LeftWeapon = unit.RightWeapon;
            
                unit.attackSpeedMultiplier = 10f;
                unit.balanceMultiplier = 10000f;
                unit.balanceForceMultiplier = 5f;
                unit.massMultiplier = 9999999f;
            FhpSLib.HelpLibrary.SetMoves(
                unit,
                new GameObject[]
                {
                    (GameObject)SLMALoader.SDic["moves"]["Small_Hover"],
                    Loader.Unkillable,
                    Loader.UnAttackableglobal
                });
            unit.voiceBundle = Loader.Garysounds;
            // The path is built from fixed strings here, not by splitting VocalRef as the other
            // units do.
            typeof(UnitBlueprint).GetField("vocalPathData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(unit, new TFBGames.AudioPathData("Intreasting Units", "Gary", 1f, 1f));
            // The props are shared prefab assets, so they are cleared from the list, not destroyed.
            unit.m_props = new GameObject[0];
        }
        if(unit.Entity.Name == "Jotaro Kujo")
        {
            unit.Entity.SetUnlockKey("UNIT_JOTARO_KUJO");
            // Multiplies the current mass, so a multiplier of 2 becomes 10.
            unit.massMultiplier *= 5f;
            FhpSLib.HelpLibrary.SetMoves(
                unit,
                new GameObject[]
                {
                    (GameObject)SLMALoader.SDic["moves"]["ProjectileDodge_Cool2"],
                    (GameObject)SLMALoader.SDic["moves"]["ProjectileDodge_Cool2"]
                });
            unit.voiceBundle = Loader.Jotarosounds;
            typeof(UnitBlueprint).GetField("vocalPathData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(unit, new TFBGames.AudioPathData("Intreasting Units", "Jotaro Kujo", 1f, 1f));
            // There are seven props, so the m_propData array built below also has seven slots.
            unit.m_props = new GameObject[]
            {
                (GameObject)SLMALoader.SDic["clothes"]["Shirt001"],
                (GameObject)SLMALoader.SDic["clothes"]["Medieval_Pants002"],
                (GameObject)SLMALoader.SDic["clothes"]["Pirate_Belt004"],
                (GameObject)SLMALoader.SDic["clothes"]["Pirate_Belt004"],
                (GameObject)SLMALoader.SDic["clothes"]["Crusader_Knight_Boots"],
                Loader.JKHat,
                Loader.JKVest
            };
            // Each m_isTeamColor array has the same length as its m_colors array and stays all
            // false.
            PropItemData shirtData = new PropItemData
            {
                m_colors = new int[1]
                {
                    33
                },
                m_isTeamColor = new bool[1]
            };
            PropItemData pantsData = new PropItemData
            {
                m_colors = new int[1]
                {
                    29
                },
                m_isTeamColor = new bool[1]
            };
            PropItemData secondBeltData = new PropItemData
            {
                m_colors = new int[2]
                        {
                            26, 70
                },
                m_isTeamColor = new bool[2]
            };
            PropItemData firstBeltData = new PropItemData
            {
                m_colors = new int[2]
                        {
                            32, 70
                },
                m_isTeamColor = new bool[2]
            };
            PropItemData bootsData = new PropItemData
            {
                m_colors = new int[4]
                        {
                                74,
                                74,
                                74,
                                74
                        },
                m_isTeamColor = new bool[4]
            };
            // Slot 0 holds the shirt, 1 the pants, 2 the first belt, 3 the second belt and 4 the
            // boots. Slots 5 and 6 belong to the hat and the vest and get default data.
            unit.m_propData = new PropItemData[7];
            unit.m_propData[0] = shirtData;
            unit.m_propData[1] = pantsData;
            unit.m_propData[3] = secondBeltData;
            unit.m_propData[2] = firstBeltData;
            unit.m_propData[4] = bootsData;
            unit.m_propData[5] = new PropItemData();
            unit.m_propData[6] = new PropItemData();

            // Assigned after the other edits, so this value replaces any health the template had.
            unit.health = 2500;

            SLMATool.UnitCost(unit, 20000);
        }
    }


    public static void EditClothes(GameObject cloth, CharacterItem item, PropItemData data, Landfall.TABS.Unit unit, int index, LandfallContentDatabase db)
    {
        
    }
    public static void EditProjectiles(GameObject proj, ProjectileHit projhit, Landfall.TABS.Unit unit, LandfallContentDatabase db)
    {

    }
    public static void EditCombatMoves(GameObject move, int index, Landfall.TABS.Unit unit, LandfallContentDatabase db)
    {

    }
    /// <summary>
    /// Runs on a unit that has already spawned and picks it by its blueprint name. Every addition
    /// here lives on that unit's own GameObjects, except the battle-start task that is added for
    /// GARY.
    /// </summary>
    public static void CodeAfterSpawn(Landfall.TABS.Unit unit, LandfallContentDatabase db)
    {
        if (unit.unitBlueprint.Entity.Name == "Jotaro Kujo")
        {
            // The colour is RGB 128, 0, 128 on a 0–255 scale.
            unit.gameObject.AddComponent<HighlightColor>().color = new Color(0.5019608f, 0f, 0.5019608f);
            // Finds the belt by its full instance name and lowers it 0.1 on local Y. The break
            // stops after the first match, so at most one belt under the hip moves.
            foreach (PropItem prop in unit.data.hip.GetComponentsInChildren<PropItem>())
            {
                if (prop.gameObject.name == "CP_Pirate_Belt004(Clone)")
                {
                    prop.transform.localPosition -= new Vector3(0, 0.1f, 0);
                    break;
                }
            }
            foreach (PropItem prop in unit.data.head.GetComponentsInChildren<PropItem>())
            {
                if (prop.gameObject.name == "CP_Pirate_Belt004(Clone)")
                {
                    prop.transform.localPosition -= new Vector3(0, 0.1f, 0);
                    break;
                }
            }
            // The me reference is set before awake() is called by hand, so awake can read the
            // unit.
            Jotaro jotaro = unit.gameObject.AddComponent<Jotaro>();
            jotaro.me = unit;
            jotaro.awake();
            
        }
        if(unit.unitBlueprint.Entity.Name == "Chest Dude")
        {
            // The colour is RGB 255, 215, 0 on a 0–255 scale.
            unit.gameObject.AddComponent<HighlightColor>().color = new Color(1, 0.8431373f, 0f);
            unit.gameObject.AddComponent<SlowProjectileSpawner>();
        }
        if (unit.unitBlueprint.name == "GARY")
        {
            GameModeService service = ServiceLocator.GetService<GameModeService>();
            // Creates a new root object and puts the unit under it. DestroySelfWhenUnitDestroyed
            // receives the unit it has to watch.
            GameObject newEndingObject = new GameObject("GARY");
            newEndingObject.AddComponent<DestroySelfWhenUnitDestroyed>().unit = unit;

            unit.gameObject.transform.parent = newEndingObject.transform;

            // The BlockAlways move is placed under the torso and its Counter is removed. The
            // BlockMove is set to stop and destroy projectiles, with zero impulse and a block
            // power of 100000000.
            GameObject block = UnityEngine.Object.Instantiate((GameObject)SLMALoader.SDic["moves"]["BlockAlways"], unit.data.torso);
            UnityEngine.Object.Destroy(block.GetComponent<Counter>());
            BlockMove stbm = block.GetComponent<BlockMove>();
            stbm.stopProjectile = true;
            stbm.destoryProjectile = true;
            stbm.blockMoveImpulse = 0;
            stbm.blockPower = 100000000;
            unit.gameObject.AddComponent<AlwaysSethighlight>().color = Color.black;
            // Uses the first Wings component it finds. If no child has one, GetComponentInChildren
            // returns null and this line throws.
            unit.gameObject.GetComponentInChildren<Wings>().flightForce = 40f;
            unit.gameObject.AddComponent<GaryListner>();
            Move_DemonRage moveDemonRage = unit.gameObject.AddComponent<Move_DemonRage>();
            unit.data.muscleControl *= 3f;
            GaryListner garylistener = unit.gameObject.AddComponent<GaryListner>();
            garylistener.DR = moveDemonRage;

            // Sets the DemonRage back-reference to the listener. It then starts both coroutines on
            // the listener, so they run on that MonoBehaviour.
            UnityAction startRage = delegate ()
            {
                if (garylistener.DR != null)
                {
                    garylistener.DR.gl = garylistener;
                }
                if (garylistener.DR != null)
                {
                    garylistener.StartCoroutine(garylistener.DR.Startrage());
                    garylistener.StartCoroutine(garylistener.ip.StartShoot());
                }
            };
            // The enter-battle sequencer is private on BaseGameMode and is read by reflection from
            // the current game mode. Wrapping startRage in an iterator lets it be queued as a
            // TaskSequence, so the rage starts when battle begins and not at spawn. Each GARY
            // spawn queues one more task.
            TaskSequencer enterBattleSequencer = (TaskSequencer)typeof(BaseGameMode).GetField("m_enterBattleStateSequencer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(service.CurrentGameMode);
            IEnumerator startRageTask()
            {
                startRage();
                yield return null;
            }

            enterBattleSequencer.AddTask(new TaskSequence(startRageTask));
            // Transform.Find returns null when a child is missing, so a unit without the
            // Rigidbodies/Mesh/Armature path throws here.
            SkinnedMeshRenderer[] renderers = unit.gameObject.transform.Find("Rigidbodies").Find("Mesh").Find("Armature").GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                {
                    renderers[i].material = GarySetups.Fastmat(Color.black, false);
                }
            }
            // A scale of zero hides the head while keeping it in the hierarchy.
            unit.Head.gameObject.transform.localScale = Vector3.one * 0f;
            // Puts one fireball thrower in each hand. The GarySetups calls below then change both
            // copies the same way.
            GameObject g1 = UnityEngine.Object.Instantiate((GameObject)SLMALoader.SDic["weapons"]["Throw_FireBall"], unit.data.leftHand);
            GameObject g2 = UnityEngine.Object.Instantiate((GameObject)SLMALoader.SDic["weapons"]["Throw_FireBall"], unit.data.rightHand);
            
            GarySetups.MakeNotWeapon(g1);
            GarySetups.MakeNotWeapon(g2);
            GarySetups.GaryFlames(g1);
            GarySetups.GaryFlames(g2);
            // ragdollControl is multiplied once for every MeleeWeapon found, so two weapons give 3
            // × 3 = 9 times the original value.
            foreach (MeleeWeapon fr in unit.gameObject.GetComponentsInChildren<MeleeWeapon>())
            {
                unit.data.ragdollControl *= 3f;
                // On each swing, scans every Unit in the scene and adds 10 to
                // CurseofBinding.iterations on each unit of another team. When reading the
                // component throws NullReferenceException, the component is added instead.
                fr.swingEvent.AddListener(delegate ()
                {
                    Landfall.TABS.Unit[] allUnits = UnityEngine.Object.FindObjectsOfType<Landfall.TABS.Unit>();
                    foreach (Landfall.TABS.Unit u in allUnits)
                            {
                                if(u.Team != unit.Team)
                        {
                                        try
                                        {
                                            u.gameObject.GetComponent<CurseofBinding>().iterations += 10;
                                        }
                                        catch (NullReferenceException)
                                        {
                                            u.gameObject.AddComponent<CurseofBinding>().iterations += 10;
                                        }
                                    }
                            }
                });
            }
        }
    }
    public static void Init(LandfallContentDatabase db)
    {
        MyModItems.GetInstance();
        com = "——————————Fations and Units——————————";

        // Each unit is created from the database's unit-editor blueprint and gets its own icon
        // from Loader.
        UnitBlueprint bp = SLMATool.CreateUnit(
            "Chest Dude",
            db.m_unitEditorBlueprint,
            null,
            Loader.ChestGuyicon);
        
        UnitBlueprint bp2 = SLMATool.CreateUnit(
            "GARY",
            db.m_unitEditorBlueprint,
            null,
            Loader.garyicon);

        UnitBlueprint bp3 = SLMATool.CreateUnit(
            "Deforester",
            db.m_unitEditorBlueprint,
            null,
            Loader.flamethrowericon);

        UnitBlueprint bp4 = SLMATool.CreateUnit(
            "Jotaro Kujo",
            db.m_unitEditorBlueprint,
            null,
            Loader.JotaroKujoIcon);

        // ToList makes a copy, so the Add calls below change ls and not the faction's own Units.
        Faction Faction = (Faction)SLMALoader.SDic["factions"]["Secret"];
        ls = Faction.Units.ToList();
        ls.Add(bp);
        ls.Add(bp2);
        ls.Add(bp3);
        ls.Add(bp4);

        com = "——————————Clothes——————————";

        com = "——————————Weapons——————————";
        // LoadWeapon must run before any blueprint edit that reads Loader.Flamethrower.
        weapon = UManager.LoadWeapon("Assets/TreeSword_1 Weapons_VB.prefab", 485513112, -2, 18000, true, "Small tree", true, "SmallTree_Weapons_VB", 1, 3);
        Loader.Flamethrower = UManager.LoadWeapon("Assets/Flame thrower.prefab", 820019871, -2, 0, false, "Flame Thrower", true, "Flame thrower", 0, 0);




        com = "——————————Effects——————————";

        com = "——————————Explosions——————————";

        com = "——————————UnitBases——————————";
        // This is the "Sigma" object that EditBlueprint later uses as GARY's UnitBase.
        SLMA.UPool.MyPool.AddObject("Sigma", (GameObject)SLMALoader.SDic["bases"]["Humanoid"], true, HideFlags.HideAndDontSave, null, 0, true);



        com = "——————————Projectiles——————————";

        SLMA.UPool.MyPool.AddObject("Custom Projectile", (GameObject)SLMALoader.SDic["projectiles"]["P_Spear"], true, HideFlags.HideAndDontSave, null, 0, false);

        com = "——————————Moves——————————";

    }
    /// <summary>
    /// Matches only range weapons named "Flame thrower(Clone)". That is the name Unity gives an
    /// instance of the prefab that LoadWeapon renamed to "Flame thrower".
    /// </summary>
    public static void EditWeapons(GameObject weapon, Team team, Landfall.TABS.Unit unit, MeleeWeapon melee, RangeWeapon range, LandfallContentDatabase db)
    {
        if(range != null)
        {
            if(range.gameObject.name == "Flame thrower(Clone)")
            {
                range.gameObject.AddComponent<FlameThrower>();
                // Turns off autoplay on the flame thrower's first particle system, so flames show
                // only when the FlameThrower component starts them.
                range.GetComponentInChildren<ParticleSystem>().playOnAwake = false;
            }
        }
        
    }
    /// <summary>
    /// Filled by Init with the Secret faction's units plus the four new blueprints.
    /// </summary>
    public static List<UnitBlueprint> ls = [];
    public static string modname = "com.drarotra.IU";
    public static string modder = "SylaVia";
    private static string com = "S29ya2lh";
    /// <summary>
    /// Changes the loaded asset itself and returns it. Every later edit, and every instance spawned
    /// from it, shares these changes.
    /// </summary>
    public static GameObject LoadWeapon(string assetname, int iD, int modid, int curveforce, bool istree, string name, bool showineditor, string gameobjectname, float force, float range)
    {
        var bundle = Loader.Bundle2.LoadAsset<GameObject>(assetname);
        bundle.name = gameobjectname;
        WeaponItem weaponItem = new WeaponItem();
        try
        {
            weaponItem = bundle.GetComponent<WeaponItem>();
        }
        catch (Exception)
        {
            weaponItem = bundle.AddComponent<WeaponItem>();
        }
        // The three assignments stop at the first missing component. A prefab with a
        // CollisionWeapon but no MeleeWeapon gets impactMultiplier set, but not range or
        // curveForce. The exception is swallowed.
        try
        {
            bundle.GetComponent<CollisionWeapon>().impactMultiplier = force;
            bundle.GetComponent<MeleeWeapon>().maxRange = range;
            bundle.GetComponent<MeleeWeapon>().curveForce = curveforce;
        }
        catch (Exception)
        {

        }
        bundle.AddComponent<GOSLMA>();
        // m_entity and m_gearType are private on CharacterItem, so they are set by reflection.
        // Every weapon loaded here gets a new Weapon entity and the MeleeRightHand gear type, the
        // flame thrower included.
        typeof(CharacterItem).GetField("m_entity", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
.SetValue(weaponItem, new DatabaseEntity(WorkshopContentType.Weapon));
        typeof(CharacterItem).GetField("m_gearType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
.SetValue(weaponItem, UnitRig.GearType.MeleeRightHand);
        weaponItem.Entity.Name = name;
        // The scale is halved, so 1 becomes 0.5. The prefab moves up 0.5 and its ForcePoint child
        // moves up 1. If there is no ForcePoint child, Find returns null and this throws.
        if (istree)
        {
            bundle.transform.localScale /= 2f;
            bundle.transform.localPosition += Vector3.up / 2f;
            bundle.transform.Find("ForcePoint").transform.localPosition += Vector3.up;
        }
        // Reads the database's private weapon dictionary and adds the prefab under a GUID built
        // from (iD, modid). Dictionary.Add throws ArgumentException on a duplicate key, so loading
        // the same pair twice fails the second time.
        if (showineditor)
        {
            var weapons = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_weapons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().LandfallContentDatabase);
            bundle.GetComponent<CharacterItem>().Entity.GUID = new DatabaseID(iD, modid);
            weapons.Add(bundle.GetComponent<CharacterItem>().Entity.GUID, bundle);
        }
        return bundle;
    }
}
