/*
 * Checks five smaller features of the plug-in, each in a scene set up through Host: the
 * secret-unit unlock objects placed in particular named scenes, the shared item registry,
 * right-click removal of GARY under the placement cursor, OnEquipWorky attaching a combat move to
 * the unit above it, and StopStarPlatinuim ending a punch barrage. Each test drives frames itself
 * through EngineLoop and reads results back through Unity lookups. The order of ticks and state
 * changes inside each test is therefore part of what is being checked.
 */
using System;
using System.Linq;
using DM;
using Landfall.TABS;
using Landfall.TABS.AI.Systems;
using Landfall.TABS.UnitPlacement;
using Unity.Entities;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace OBNETO.Tests
{
    public class ExtrasTests
    {
        const string Knight = "UNIT_SECRET_KNIGHT";

        /// <summary>
        /// Looks the object up by exact name across all scene objects. SingleOrDefault gives null
        /// when there is none and throws if two share the name, so each unlock may be placed at
        /// most once per scene.
        /// </summary>
        static GameObject Unlock(string name) => Object.FindObjectsOfType<GameObject>().SingleOrDefault(g => g.name == name);

        [Fact]
        public void Each_secret_scene_places_its_unlock_and_another_scene_none()
        {
            // Each row holds the scene, the expected clone name, a world position and a uniform
            // scale. The table is also reused for the cross checks below.
            var unlocks = new[]
            {
                ("02_Lvl2_Farmer_VC", "Deforster Unlock(Clone)", new Vector3(-11f, 1.8f, 23f), 0.5f),
                ("03_Lvl2_Ancient_VC", "Chest Dude Unlock(Clone)", new Vector3(5.05f, 13.95f, 27.95f), 0.25f),
                ("05_Sandbox_Medieval_VC", "Jotaro Unlock 4(Clone)", new Vector3(33.4197f, 62.4325f, 137.4187f), 6f),
                ("00_Lvl2_Halloween_VC", "GaryUnlock(Clone)", new Vector3(6.1375f, -2.05f, 30.4f), 1f),
            };
            foreach (var (scene, name, position, scale) in unlocks)
            {
                Host.Scene(scene);
                var unlock = Unlock(name);
                Host.Near(position, unlock.transform.position);
                Host.Near(Vector3.one * scale, unlock.transform.localScale);
                // Only the current scene's unlock may exist: loading the next scene must have
                // removed the previous one, so exactly one row of the table finds its object.
                Assert.Single(unlocks, u => Unlock(u.Item2) != null);
            }
            // Runs after the loop, whose last scene is the Halloween one, so GaryUnlock is the
            // object present here.
            Assert.Equal(Color.white, Unlock("GaryUnlock(Clone)").GetComponentInChildren<ParticleSystemRenderer>().material.color);

            Host.Scene("05_Sandbox_Medieval_VC");
            var rotation = Unlock("Jotaro Unlock 4(Clone)").transform.rotation;
            // The rotation is checked through its x, y and z quaternion parts alone, with a
            // tighter 0.001 tolerance; w is left out.
            Host.Near(new Vector3(0.4323f, -0.5602f, -0.5572f), new Vector3(rotation.x, rotation.y, rotation.z), 0.001f);

            // A scene outside the table must get none of the four unlocks.
            Host.Scene("Some_Other_Scene");
            Assert.All(unlocks, u => Assert.Null(Unlock(u.Item2)));
        }

        [Fact]
        public void The_item_registry_finds_items_by_name_and_refuses_a_name_twice()
        {
            Host.Load();
            // The registry is a shared instance, the same object Loader holds, so items added here
            // stay for later tests in the run.
            var registry = MyModItems.GetInstance();
            Assert.Same(Loader.modItems, registry);
            var item = new GameObject("Item").AddComponent<Item>();
            item.name = "Tree Sword";
            item.Kind = Item.kind.Weapon;

            registry.AddItem(item);
            Assert.Same(item, registry.GetItem("Tree Sword", Item.kind.Weapon));
            Assert.Null(registry.GetItem("Flame Sword", Item.kind.Weapon));
            // Adding the same item again throws instead of replacing the stored one.
            Assert.Throws<ArgumentException>(() => registry.AddItem(item));
        }

        [Fact]
        public void A_right_click_on_the_hovered_unit_removes_it()
        {
            Host.Scene();
            var gary = Host.Spawn("GARY", Team.Blue);
            var other = Host.Spawn(Knight, Team.Blue, 3);
            var cursor = new GameObject("Cursor").AddComponent<PlacementCursor>();
            // The cursor's hover target is private, so the test sets it by reflection to stand in
            // for the mouse pointing at a unit.
            var hovered = typeof(PlacementCursor).GetField("m_hoveredGameObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            gary.gameObject.AddComponent<MakeGaryRemovableByCursor>().unit = gary;
            var teams = World.Active.GetOrCreateManager<TeamSystem>();

            // The first click lands while the knight is hovered, and the next frame hovers GARY
            // with no click, so GARY must survive both. Removal needs the click and the hover in
            // the same frame.
            hovered.SetValue(cursor, other.gameObject);
            Input.SetMouseButtonDown(1);
            EngineLoop.Tick(0.02f);
            hovered.SetValue(cursor, gary.gameObject);
            EngineLoop.Tick(0.02f);
            Assert.Contains(gary, teams.GetTeamUnits(Team.Blue));

            Input.SetMouseButtonDown(1);
            EngineLoop.Tick(0.02f);
            Assert.DoesNotContain(gary, teams.GetTeamUnits(Team.Blue));
            // Unity's overloaded equality makes a destroyed object compare equal to null. That is
            // how the test sees GARY was destroyed and not just taken off the team.
            Assert.True(gary == null);
            Assert.True(other != null);
        }

        [Fact]
        public void OnEquipWorky_gives_the_unit_it_is_under_one_combat_move()
        {
            Host.Scene();
            var knight = Host.Spawn(Knight, Team.Red);
            var loose = new GameObject("Loose");
            loose.AddComponent<OnEquipWorky>();
            // With no unit above it, the component adds nothing.
            Assert.Empty(loose.GetComponentsInChildren<SpecialAbility>());

            var slot = new GameObject("Slot");
            slot.transform.parent = knight.transform;
            slot.AddComponent<OnEquipWorky>();
            // Placed under the knight, it adds exactly one ability. The ability is parented to the
            // knight's own transform instead of the slot, and its name must be a clone of one of
            // the game's combat moves.
            var move = Assert.Single(knight.GetComponentsInChildren<SpecialAbility>());
            Assert.Same(knight.transform, move.transform.parent);
            Assert.Contains(move.name, ContentDatabase.Instance().LandfallContentDatabase.GetCombatMoves().Select(m => m.name + "(Clone)"));
        }

        [Fact]
        public void StopStarPlatinuim_ends_a_barrage_after_3_seconds_with_the_last_clip()
        {
            Host.Scene();
            var knight = Host.Spawn(Knight, Team.Red);
            var barrage = new GameObject("Barrage");
            var follow = barrage.AddComponent<GoInfrontofUnitEnemy>();
            follow.Jotaro = knight;
            // Switched off so it runs no frames of its own in this test; only its knight reference
            // is set.
            follow.enabled = false;
            var punches = barrage.AddComponent<ContinuesPunchs>();
            var lastOra = new GameObject("LastOra");
            barrage.AddComponent<StopStarPlatinuim>();

            // At 2.9 s the barrage must still be running with its looping source at 0.6 volume.
            // The loop below then ticks at most 20 more frames of 0.02 s, so the stop has to come
            // before about 3.3 s.
            EngineLoop.Run(2.9f);
            Assert.False(punches.Stoppunchs);
            var loop = barrage.GetComponent<AudioSource>();
            Assert.Equal(0.6f, loop.volume);
            for (int i = 0; i < 20 && !punches.Stoppunchs; i++) EngineLoop.Tick(0.02f);
            Assert.True(punches.Stoppunchs);
            Assert.Equal(0.15f, loop.volume);
            // After the stop the loop drops to 0.15, and a child source plays Loader.clip3 as the
            // closing sound.
            Assert.Contains(barrage.GetComponentsInChildren<AudioSource>(), a => a.clip == Loader.clip3 && a.isPlaying);
            EngineLoop.Tick(0.02f);
            // One further frame destroys the barrage and the LastOra object with it.
            Assert.True(barrage == null);
            Assert.True(lastOra == null);
        }
    }
}
