/*
 * Checks what one chainloader load leaves behind. This covers the success log line, the plug-in's
 * unit base, weapons, props and combat moves in the content tables, and the Matches Dont End
 * setting. It also covers a sound category, the Harmony patches and the Secret faction's unit
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using DM;
using HarmonyLib;
using Landfall.TABS;
using Xunit;

namespace OBNETO.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Loading_through_the_chainloader_registers_the_content_and_sorts_the_Secret_faction()
        {
            Host.Load();

            Assert.Contains("Loaded com.drarotra.IU Successfully", Host.Log);
            Assert.Same(Loader.ChestGuyBase, Host.Table("m_unitBases")[new DatabaseID(551721487, -2)]);
            Assert.Same(Loader.Flamethrower, Host.Table("m_weapons")[new DatabaseID(820019871, -2)]);
            Assert.Same(UManager.weapon, Host.Table("m_weapons")[new DatabaseID(485513112, -2)]);
            Assert.Contains(Loader.JKHat, Host.Table("m_characterProps").Values);
            Assert.Contains(Loader.JKVest, Host.Table("m_characterProps").Values);
            var assets = Host.Field<Dictionary<DatabaseID, UnityEngine.Object>>(ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets");
            // Each ability must be in both the combat-move table and the asset loader's
            // non-streamable assets, under the same ID.
            foreach (var (id, ability) in new[] { (new DatabaseID(-1, 802699326), Loader.Unkillable), (new DatabaseID(-1, 27272230), Loader.UnAttackableglobal) })
            {
                Assert.Same(ability, Host.Table("m_combatMoves")[id]);
                Assert.Same(ability, assets[id]);
            }
            var setting = ServiceLocator.GetService<GlobalSettingsHandler>().GetSettingsInstance("Matches Dont End");
            Assert.Contains(setting, Host.Field<SettingsInstance[]>(ServiceLocator.GetService<GlobalSettingsHandler>(), "m_bugsSettings"));
            Assert.Contains(ServiceLocator.GetService<SoundPlayer>().soundBank.Categories, c => c.categoryName == "Intreasting Units");
            Assert.True(Harmony.HasAnyPatches(UManager.modname));

            var units = Host.Secret.Units;
            // OrderBy is stable, so equal costs keep their place; the check fails only if a
            // cheaper unit comes after a dearer one.
            Assert.Equal(units.OrderBy(u => u.GetUnitCost(true)).ToArray(), units);
            // The first set is the superset: the four unit names need only appear among the
            // faction's names.
            Assert.Subset(units.Select(u => u.Entity.Name).ToHashSet(), new HashSet<string> { "Deforester", "Chest Dude", "GARY", "Jotaro Kujo" });
        }
    }
}
