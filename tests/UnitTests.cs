/*
 * Checks each Secret-faction unit the plug-in adds, from its blueprint values through its
 * behaviour in short simulated fights. The units covered are the Deforester's flame timer, Chest
 * Dude's homing spheres, GARY's beam, looks and curse, CurseofBinding on its own, Jotaro's time
 * stop and Star Platinum's barrage. Units are spawned through Host at ground level at the given x
 * and z. The tests then advance frames with EngineLoop, so most figures are tied to elapsed time.
 * A knight starts at 100 health, and the damage figures are traced from that.
 */
using System.Linq;
using System.Threading;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace OBNETO.Tests
{
    public class UnitTests
    {
        const string Knight = "UNIT_SECRET_KNIGHT";

        [Fact]
        public void Deforester_burns_a_second_of_flame_per_shot_up_to_five()
        {
            Host.Scene();
            var bp = Host.Blueprint("Deforester");
            Assert.Equal(1000u, bp.GetUnitCost(true));
            Assert.Same(Loader.Flamethrower, bp.RightWeapon);
            // Props are compared in order, so the blueprint's list order matters.
            Assert.Equal(new[] { "CP_BulletProofVest006", "CP_Western_pants001", "CP_evil_cleric_shirt001", "CP_KevlarHelmet001Goggles", "CP_Western_gloves001", "CP_VigilanteBoots001" },
                bp.m_props.Select(p => p.name));
            var deforester = Host.Spawn("Deforester", Team.Red);
            var enemy = Host.Spawn(Knight, Team.Blue, 0, 5);
            // Two frames let the spawned units finish their start-up before components are read.
            EngineLoop.Tick(0.02f);
            EngineLoop.Tick(0.02f);

            var flame = deforester.GetComponentInChildren<FlameThrower>();
            var fire = flame.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "Fire (1)");
            // The fire must not start on its own when created.
            Assert.False(fire.playOnAwake);
            int activated = 0, disabled = 0;
            foreach (var e in flame.GetComponentsInChildren<DelayEvent>())
                e.delayedEvent.AddListener(() => { if (e.name == "SetActive") activated++; else disabled++; });
            Host.Attack(deforester, enemy);
            // Each shot adds one second to More. The first gives 1; six more would give 7 but stop
            // at the cap of 5.
            Assert.Equal(1f, flame.More);
            for (int i = 0; i < 6; i++) Host.Attack(deforester, enemy);
            Assert.Equal(5f, flame.More);

            EngineLoop.Tick(0.02f);
            EngineLoop.Tick(0.02f);
            Assert.True(fire.isPlaying);
            Assert.Equal((1, 0), (activated, disabled));
            // Two frames of 0.02 s burn 0.04 s, so 5 falls to 4.96, checked to three decimals. By
            // now the fire is playing and has been started once.
            Assert.Equal(4.96f, flame.More, 3);
            // Eleven more seconds drain the remaining 4.96, after which the fire has stopped and
            // the shutdown event has fired once.
            EngineLoop.Run(11f);
            Assert.True(flame.More <= 0);
            Assert.False(fire.isPlaying);
            Assert.Equal((1, 1), (activated, disabled));
        }

        [Fact]
        public void Chest_Dude_shines_gold_and_fires_homing_spheres_that_hit_for_11()
        {
            Host.Scene();
            var bp = Host.Blueprint("Chest Dude");
            Assert.Equal(4000u, bp.GetUnitCost(true));
            Assert.Same(Loader.ChestGuyBase, bp.UnitBase);
            // A movement multiplier of 0 keeps the unit in place.
            Assert.Equal(0f, bp.movementSpeedMuiltiplier);
            var chest = Host.Spawn("Chest Dude", Team.Red);
            var enemy = Host.Spawn(Knight, Team.Blue, 0, 10);
            EngineLoop.Tick(0.02f);
            EngineLoop.Tick(0.02f);
            Assert.Equal(new Color(1, 0.8431373f, 0f), Host.Highlight(chest));
            // No spheres exist before battle starts.
            Assert.Empty(Object.FindObjectsOfType<SlowProjectile>());

            Host.Mode.EnterBattleState();
            EngineLoop.Run(0.6f);
            var sphere = Object.FindObjectsOfType<SlowProjectile>().First();
            Assert.Same(chest, sphere.OwnerUnit);
            var material = sphere.GetComponent<MeshRenderer>().material;
            // The sphere takes one of three colours, and its emission is that colour times 25.
            Assert.Contains(material.color, new[] { Color.green, Color.cyan, Color.magenta });
            Assert.True(material.IsKeywordEnabled("__EMISSION"));
            Assert.Equal(material.color * 25f, material.GetColor("_EmissionColor"));
            float before = Vector3.Distance(sphere.transform.position, enemy.data.head.position);
            EngineLoop.Run(0.5f);
            // Homing: within half a second the sphere must close more than 5 units on the enemy's
            // head.
            Assert.True(Vector3.Distance(sphere.transform.position, enemy.data.head.position) < before - 5f);

            // The hit is delivered by message, with a collision built for the head, without
            // waiting for physics.
            sphere.gameObject.SendMessage("OnCollisionEnter", new Collision(enemy.data.head));
            // The knight starts at 100, so 89 means the hit dealt 11. The knock leaves a velocity
            // of more than 900 along negative z.
            Assert.Equal(89f, enemy.data.health);
            Assert.True(enemy.data.mainRig.velocity.z < -900f);
            var boom = Object.FindObjectsOfType<AudioSource>().Single(a => a.clip == Loader.ProjectileExplo);
            Assert.True(boom.isPlaying);
            // The explosion's particles share the sphere's colour, and the sphere is gone one
            // frame later.
            Assert.Equal(material.color, boom.GetComponentInChildren<ParticleSystemRenderer>().material.color);
            EngineLoop.Tick(0.02f);
            Assert.True(sphere == null);
        }

        [Fact]
        public void GARY_spawns_dark_and_winged_rages_beams_and_curses_with_his_fist()
        {
            Host.Scene();
            var bp = Host.Blueprint("GARY");
            // GARY costs the same as the unit UNIT_LEGACY_LEG_DARKP.
            Assert.Equal(Host.Blueprint("UNIT_LEGACY_LEG_DARKP").GetUnitCost(true), bp.GetUnitCost(true));
            Assert.Same(SLMA.UPool.MyPool.GetObject("Sigma"), bp.UnitBase);
            Assert.Same(SLMALoader.SDic["weapons"]["FistReferencePeasant"], bp.LeftWeapon);
            var shirt = (GameObject)SLMALoader.SDic["clothes"]["Shirt001"];
            // EditBlueprint is run on a copy so the real blueprint stays untouched. It must strip
            // every prop, and the later shirt check shows the shared shirt asset itself survives.
            var copy = Object.Instantiate(bp);
            copy.m_props = new[] { shirt };
            UManager.EditBlueprint(copy, DM.ContentDatabase.Instance().LandfallContentDatabase);
            Assert.Empty(copy.m_props);
            var gary = Host.Spawn("GARY", Team.Blue);
            var near = Host.Spawn(Knight, Team.Red, 0, 6);
            var far = Host.Spawn(Knight, Team.Red, 0, 12);
            EngineLoop.Tick(0.02f);
            EngineLoop.Tick(0.02f);

            // The unit's ability names must include these three; more may be present.
            Assert.Subset(gary.GetComponentsInChildren<SpecialAbility>().Select(a => a.name).ToHashSet(),
                new[] { "Small_Hover(Clone)", "Immortality(Clone)", "UnAttackable(Clone)" }.ToHashSet());
            Assert.Equal("GARY", gary.transform.root.name);
            var block = gary.data.torso.GetComponentInChildren<BlockMove>();
            // The torso's block move stops and destroys projectiles with no impulse and a power of
            // 100000000, and it has no Counter.
            Assert.Equal((true, true, 0f, 100000000f), (block.stopProjectile, block.destoryProjectile, block.blockMoveImpulse, block.blockPower));
            Assert.Null(block.GetComponent<Counter>());
            Assert.True(shirt != null);
            Assert.Equal(Color.black, Host.Highlight(gary));
            Assert.Equal(40f, gary.GetComponentInChildren<Wings>().flightForce);
            Assert.Equal(Color.black, gary.transform.Find("Rigidbodies/Mesh/Armature").GetComponent<SkinnedMeshRenderer>().material.color);
            Assert.Equal(Vector3.zero, gary.Head.localScale);
            foreach (var hand in new[] { gary.data.leftHand, gary.data.rightHand })
            {
                var fireball = hand.Find("Throw_FireBall(Clone)");
                // Each hand holds a fireball clone with its weapon, item and cost components
                // removed.
                Assert.Null(fireball.GetComponent<WeaponItem>());
                Assert.Null(fireball.GetComponent<Weapon>());
                Assert.Null(fireball.GetComponent<Cost>());
            }
            const string trail = "Throw_FireBall(Clone)/ObjectTransform/p_Fireball_1 Prefabs_VB(Clone)/Mid/Blck_fire_Trail";
            // The trail appears only after a delay, so this polls up to 100 rounds, each sleeping
            // 20 ms of real time and ticking one 0.02 s frame.
            for (int i = 0; i < 100 && gary.data.rightHand.Find(trail) == null; i++) { Thread.Sleep(20); EngineLoop.Tick(0.02f); }
            Assert.NotNull(gary.data.rightHand.Find(trail));

            Host.Mode.EnterBattleState();
            EngineLoop.Run(2.5f);
            var beam = Object.FindObjectOfType<InfiniteParticle>();
            // After 2.5 s of battle the beam targets the nearer knight at z 6, which has lost
            // between 0.1 and 10 health. The far knight's head is still full size at this point.
            Assert.Same(near, beam.Target);
            Assert.InRange(near.data.health, 90f, 99.9f);
            Assert.Equal(Vector3.one, far.data.head.localScale);
            // Infinite health keeps the near knight from dying, and moving it to z 100 puts it out
            // of reach, so the beam must switch to the far knight.
            near.data.health = float.PositiveInfinity;
            EngineLoop.Tick(0.02f);
            near.transform.position = new Vector3(0, 0, 100);
            EngineLoop.Run(4.8f);
            Assert.Same(far, beam.Target);
            Assert.InRange(far.data.health, 60f, 75f);
            // The far knight, under the beam, loses 25 to 40 health, has its head scaled to zero
            // and its muscle control set to -1.
            Assert.Equal(Vector3.zero, far.data.head.localScale);
            Assert.Equal(-1f, far.data.muscleControl);

            Host.Attack(gary, far);
            // One attack from GARY on the far knight leaves a ten-iteration curse on both knights
            // but none on GARY.
            Assert.All(new[] { near, far }, u => Assert.Equal(10, u.GetComponent<CurseofBinding>().iterations));
            Assert.Null(gary.GetComponent<CurseofBinding>());
        }

        [Fact]
        public void Curse_of_Binding_pins_drains_and_decides_only_when_the_team_is_gone()
        {
            Host.Scene();
            var cursed = Host.Spawn(Knight, Team.Red);
            var ally = Host.Spawn(Knight, Team.Red, 3);
            var enemy = Host.Spawn(Knight, Team.Blue, 0, 10);
            var curtains = Host.Mode.CurtainController;
            curtains.OpenCurtains();
            var title = Host.Field<Landfall.TABS.GameMode.LocalizeText>(curtains, "m_topText");
            // The title is blanked so that any later decision of the match shows up as a change.
            title.LocaleID = "";

            var curse = cursed.gameObject.AddComponent<CurseofBinding>();
            // Four iterations over 0.2 s take the knight from 100 to 50 and zero its muscle and
            // ragdoll control. They also drive its torso downward faster than 100.
            curse.iterations = 4;
            EngineLoop.Run(0.2f);
            Assert.Equal(50f, cursed.data.health, 3);
            Assert.Equal((0f, 0f), (cursed.data.muscleControl, cursed.data.ragdollControl));
            Assert.True(cursed.data.torso.GetComponent<Rigidbody>().velocity.y < -100f);

            // Four more iterations kill it.
            curse.iterations = 4;
            EngineLoop.Run(0.2f);
            Assert.True(cursed.data.Dead);
            // The googly eyes of the cursed knight's whole team go still, while the enemy's do
            // not. No winner is shown while an ally still stands.
            Assert.All(new[] { cursed, ally }, u => Assert.False(u.GetComponentInChildren<GooglyEye>().enabled));
            Assert.True(enemy.GetComponentInChildren<GooglyEye>().enabled);
            Assert.Equal("", title.LocaleID);
            Assert.False(curtains.AreCurtainsClosed);

            // Once the ally also falls, to nine iterations, Blue is declared the winner with Not
            // Even Close and the curtains close.
            ally.gameObject.AddComponent<CurseofBinding>().iterations = 9;
            EngineLoop.Run(0.3f);
            Assert.Equal("LABEL_BLUE_VICTORY", title.LocaleID);
            Assert.Equal("Not Even Close", Host.Field<TMPro.TMP_Text>(curtains, "m_topSubText").text);
            Assert.True(curtains.AreCurtainsClosed);
        }

        [Fact]
        public void Jotaro_stops_time_every_12_seconds_and_lands_queued_hits_once()
        {
            Host.Scene();
            var bp = Host.Blueprint("Jotaro Kujo");
            Assert.Equal((20000u, 2500f), (bp.GetUnitCost(true), bp.health));
            Assert.Contains(Loader.JKHat, bp.m_props);
            var jotaro = Host.Spawn("Jotaro Kujo", Team.Red);
            var enemy = Host.Spawn(Knight, Team.Blue, 0, 20);
            var slow = Host.Spawn(Knight, Team.Blue, 0, 30);
            // Halving this knight's step multiplier lets the test check later that the time stop
            // restores each unit's own value and not a fixed one.
            slow.GetComponentInChildren<StepHandler>().multiplier = 0.5f;
            EngineLoop.Tick(0.02f);
            EngineLoop.Tick(0.02f);
            Assert.Equal(new Color(0.5019608f, 0f, 0.5019608f), Host.Highlight(jotaro));
            var belts = jotaro.data.hip.GetComponentsInChildren<PropItem>().Where(p => p.name == "CP_Pirate_Belt004(Clone)").ToArray();
            // The two pirate belts sit at heights -0.1 and 0 on the hip.
            Assert.Equal((-0.1f, 0f), (belts[0].transform.localPosition.y, belts[1].transform.localPosition.y));

            EngineLoop.Run(0.5f);
            var star = Object.FindObjectOfType<GoInfrontofUnitEnemy>();
            Assert.Same(jotaro, star.Jotaro);
            var torso = star.transform.Find("Scaler/Armature/M_Torso");
            var arm = star.transform.Find("Scaler/Armature/M_Arm_Left");
            var unitTorso = jotaro.data.torso.Find("M_Torso");
            // Star Platinum's left arm must sit at the same offset from its torso as Jotaro's left
            // arm does from his. The expected position is its torso minus the unit's torso-to-arm
            // offset.
            Host.Near(torso.position - (unitTorso.position - jotaro.data.leftArm.Find("M_Arm_Left").position), arm.position);

            enemy.transform.position = new Vector3(0, 0, 5);
            // Moving the enemy to z 5 brings it near. About 12.1 s after spawn (0.04 + 0.5 +
            // 11.6), time is stopped, the enemy is frozen and its step multiplier is 0.
            EngineLoop.Run(11.6f, 0.05f);
            var time = jotaro.GetComponent<Jotaro>();
            Assert.True(time.IstimeStoped);
            Assert.True(enemy.IsFrozen);
            Assert.Equal(0f, enemy.GetComponentInChildren<StepHandler>().multiplier);
            star.GetComponentInChildren<HitOnTrigger>().gameObject.SendMessage("OnCollisionEnter", new Collision(enemy.data.torso));
            // A hit during the stop does no damage yet.
            Assert.Equal(100f, enemy.data.health);

            EngineLoop.Run(6f, 0.05f);
            Assert.False(time.IstimeStoped);
            Assert.False(enemy.IsFrozen);
            Assert.Equal((1f, 0.5f), (enemy.GetComponentInChildren<StepHandler>().multiplier, slow.GetComponentInChildren<StepHandler>().multiplier));
            // Six seconds later time runs again, the step multipliers return to 1 and 0.5, and the
            // queued hit lands for 5.
            Assert.Equal(95f, enemy.data.health);
            EngineLoop.Run(12f, 0.05f);
            // Twelve more seconds change nothing, so the queued hit is applied only once.
            Assert.Equal(95f, enemy.data.health);
        }

        [Fact]
        public void Star_Platinum_punches_in_front_of_a_near_target_and_goes_back_when_it_is_gone()
        {
            Host.Scene();
            var jotaro = Host.Spawn("Jotaro Kujo", Team.Red);
            var enemy = Host.Spawn(Knight, Team.Blue, 0, 5);
            EngineLoop.Run(1f);
            var star = Object.FindObjectOfType<ContinuesPunchs>();
            Assert.False(star.Stoppunchs);
            // Star Platinum stands 2.4 units along the enemy's forward from the enemy's main rig.
            Host.Near(enemy.data.mainRig.transform.position + enemy.data.mainRig.transform.forward * 2.4f, star.transform.position);
            // At least 25 hitting parts and a looping clip2 make up the barrage.
            Assert.True(star.GetComponentsInChildren<HitOnTrigger>().Length >= 25);
            var sound = star.GetComponent<AudioSource>();
            Assert.True(sound.isPlaying && sound.loop);
            Assert.Same(Loader.clip2, sound.clip);

            var hand = star.GetComponentsInChildren<HitOnTrigger>().Last().gameObject;
            hand.SendMessage("OnCollisionEnter", new Collision(enemy.data.torso));
            // A hit on the enemy deals 4 from 100, while the same hand on Jotaro leaves his 2500
            // untouched.
            Assert.Equal(96f, enemy.data.health);
            hand.SendMessage("OnCollisionEnter", new Collision(jotaro.data.torso));
            Assert.Equal(2500f, jotaro.data.health);

            enemy.transform.position = new Vector3(0, 0, 40);
            EngineLoop.Run(1f);
            // With the enemy moved to z 40 the barrage stops. Star Platinum moves 2 units behind
            // Jotaro's main rig, and its audio source is removed.
            Assert.True(star.Stoppunchs);
            Host.Near(jotaro.data.mainRig.transform.position - jotaro.data.mainRig.transform.forward * 2f, star.transform.position);
            Assert.Null(star.GetComponent<AudioSource>());
        }
    }
}
