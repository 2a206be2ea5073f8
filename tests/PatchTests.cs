/*
 * Exercises the plug-in's Harmony patches through their visible effects on spawned units and on
 * the game mode. The effects checked are immortality, the Matches Dont End setting, win reversal
 * against a team holding an immortal unit, attacks blocked during Jotaro's time stop, GARY's
 * unattackable check and highlight colour overrides. Each test loads a fresh scene first. The one
 * test that turns the setting on restores it in finally, because settings outlive the scene.
 */
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace OBNETO.Tests
{
    public class PatchTests
    {
        const string Knight = "UNIT_SECRET_KNIGHT";

        [Fact]
        public void An_immortal_unit_has_infinite_health_skips_Die_and_ignores_SetActive()
        {
            Host.Scene();
            var gary = Host.Spawn("GARY", Team.Blue);
            var knight = Host.Spawn(Knight, Team.Red, 0, 5);
            // Both health and max health read as positive infinity for GARY.
            Assert.Equal((float.PositiveInfinity, float.PositiveInfinity), (gary.data.health, gary.data.maxHealth));

            // Die still returns true for GARY, yet he is not marked dead; the knight takes the
            // normal path and dies.
            Assert.True(gary.data.healthHandler.Die(knight));
            Assert.False(gary.data.Dead);
            Assert.True(knight.data.healthHandler.Die(gary));
            Assert.True(knight.data.Dead);

            // Turning GARY's head off has no effect, while the knight's head turns off as usual.
            gary.Head.gameObject.SetActive(false);
            Assert.True(gary.Head.gameObject.activeSelf);
            knight.Head.gameObject.SetActive(false);
            Assert.False(knight.Head.gameObject.activeSelf);
        }

        [Fact]
        public void With_Matches_Dont_End_the_curtains_stay_open_and_time_at_1_until_placement()
        {
            Host.Scene();
            var setting = ServiceLocator.GetService<GlobalSettingsHandler>().GetSettingsInstance("Matches Dont End");
            // The setting is global, so the finally block below resets it to 0 even when an
            // assertion fails.
            setting.currentValue = 1;
            try
            {
                Host.Mode.CurtainController.OpenCurtains();
                Host.Mode.DecideWinner(Team.Red, "");
                Assert.False(Host.Mode.CurtainController.AreCurtainsClosed);
                // One tick after the winner is decided, the slowed time scale is forced back to 1.
                Time.timeScale = 0.2f;
                EngineLoop.Tick(0.02f);
                Assert.Equal(1f, Time.timeScale);

                // Once placement begins, no StartTimeScaleForTime object is left, and a changed
                // time scale stays changed, so the hold on time ends at placement.
                Host.Mode.EnterPlacementState();
                EngineLoop.Tick(0.02f);
                Assert.Null(Object.FindObjectOfType<StartTimeScaleForTime>());
                Time.timeScale = 0.2f;
                EngineLoop.Tick(0.02f);
                Assert.Equal(0.2f, Time.timeScale);
            }
            finally { setting.currentValue = 0; }
        }

        [Theory]
        [InlineData(Team.Red, Team.Blue, "LABEL_BLUE_VICTORY")]
        [InlineData(Team.Blue, Team.Red, "LABEL_RED_VICTORY")]
        public void A_win_against_a_team_with_an_immortal_unit_is_turned_around(Team winner, Team immortal, string shown)
        {
            Host.Scene();
            Host.Spawn("GARY", immortal);
            Host.Spawn(Knight, winner, 0, 5);
            var curtains = Host.Mode.CurtainController;
            Host.Mode.DecideWinner(winner, "Not Even Close");
            Assert.Equal(shown, Host.Field<Landfall.TABS.GameMode.LocalizeText>(curtains, "m_topText").LocaleID);
            // The subtext passed in is replaced by Kinda Close, the curtains stay open, and a
            // StartTimeScaleForTime object appears.
            Assert.Equal("Kinda Close", Host.Field<TMPro.TMP_Text>(curtains, "m_topSubText").text);
            Assert.False(curtains.AreCurtainsClosed);
            Assert.NotNull(Object.FindObjectOfType<StartTimeScaleForTime>());
        }

        [Fact]
        public void Without_an_immortal_loser_the_curtains_peek_as_usual()
        {
            Host.Scene();
            Host.Spawn(Knight, Team.Blue);
            Host.Mode.CurtainController.OpenCurtains();
            Host.Mode.DecideWinner(Team.Red, "Close Call");
            Assert.Equal("LABEL_RED_VICTORY", Host.Field<Landfall.TABS.GameMode.LocalizeText>(Host.Mode.CurtainController, "m_topText").LocaleID);
            // The usual path closes the curtains and creates no StartTimeScaleForTime.
            Assert.True(Host.Mode.CurtainController.AreCurtainsClosed);
            Assert.Null(Object.FindObjectOfType<StartTimeScaleForTime>());
        }

        [Fact]
        public void No_attack_lands_while_Jotaro_has_stopped_time()
        {
            Host.Scene();
            var jotaro = Host.Spawn("Jotaro Kujo", Team.Red);
            var knight = Host.Spawn(Knight, Team.Blue, 0, 20);
            int swings = 0;
            ((MeleeWeapon)knight.data.weaponHandler.rightWeapon).swingEvent.AddListener(() => swings++);
            // One frame lets Jotaro's components start before the flag is set directly.
            EngineLoop.Tick(0.02f);
            jotaro.GetComponent<Jotaro>().IstimeStoped = true;
            Host.Attack(knight, jotaro);
            // While the flag is set, the knight does not swing and Jotaro keeps all 2500 health.
            // Once the flag is cleared, one swing lands for 10, leaving 2490.
            Assert.Equal((0, 2500f), (swings, jotaro.data.health));
            jotaro.GetComponent<Jotaro>().IstimeStoped = false;
            Host.Attack(knight, jotaro);
            Assert.Equal((1, 2490f), (swings, jotaro.data.health));
        }

        [Fact]
        public void GARY_is_unattackable_but_by_a_unit_costing_9999999_and_a_null_target_goes_through()
        {
            Host.Scene();
            var gary = Host.Spawn("GARY", Team.Blue);
            var cheap = Host.Spawn(Knight, Team.Red, 0, 5);
            // A copy of the knight blueprint priced at 9999999 gives an attacker that passes
            // GARY's check.
            var rich = SLMATool.CreateUnit("Rich Knight", Host.Blueprint(Knight), null, null);
            SLMATool.UnitCost(rich, 9999999);
            var dear = rich.Spawn(new Vector3(3, 0, 5), Quaternion.identity, Team.Red);
            int cheapSwings = 0, dearSwings = 0;
            ((MeleeWeapon)cheap.data.weaponHandler.rightWeapon).swingEvent.AddListener(() => cheapSwings++);
            ((MeleeWeapon)dear.data.weaponHandler.rightWeapon).swingEvent.AddListener(() => dearSwings++);

            Host.Attack(cheap, gary);
            Host.Attack(dear, gary);
            // The cheap knight's attack on GARY is refused before any swing, while the dear one
            // swings once.
            Assert.Equal((0, 1), (cheapSwings, dearSwings));
            // A null target is not refused: the cheap knight swings for the first time here.
            cheap.data.weaponHandler.Attack(Vector3.zero, null, Vector3.up, WeaponHandler.ForceWeapon.Right);
            Assert.Equal(1, cheapSwings);
        }

        [Fact]
        public void A_HighlightColor_wins_over_the_colour_given_and_AlwaysSethighlight_keeps_its_own()
        {
            Host.Scene();
            var chest = Host.Spawn("Chest Dude", Team.Red);
            var gary = Host.Spawn("GARY", Team.Blue, 0, 5);
            var knight = Host.Spawn(Knight, Team.Blue, 3, 5);
            // A few frames let spawn-time setup apply each unit's own highlight first.
            EngineLoop.Run(0.06f);
            chest.SetHighlight(Color.cyan);
            gary.SetHighlight(Color.cyan);
            knight.SetHighlight(Color.cyan);
            // Chest Dude keeps its gold highlight whatever colour is asked for.
            Assert.Equal(new Color(1, 0.8431373f, 0f), Host.Highlight(chest));
            Assert.Equal((Color.cyan, Color.cyan), (Host.Highlight(gary), Host.Highlight(knight)));
            // GARY takes cyan at first but returns to black on the next frame.
            EngineLoop.Tick(0.02f);
            Assert.Equal(Color.black, Host.Highlight(gary));
        }
    }
}
