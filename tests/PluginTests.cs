/*
 * Checks what one load of the plugin leaves in the game: the sound bank, the icon bundle, the
 * ordered setup log, the written config file and the content pack. One test reloads in a fresh
 * assembly context with a changed setting.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalraTec.Achievements;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

namespace CalraTec.Tests
{
    public class PluginTests : GameTest
    {
        [Fact]
        public void AwakeLoadsTheAssetsAndLogsEachStep()
        {
            Assert.Single(SoundAPI.SoundBanks.Loaded);
            Assert.NotNull(FMCBase.Icons.LoadAsset<Sprite>("HeavyTap"));
            string[] steps = { "MG asset setup complete.", "MG config setup complete.", "MG status conditions setup complete.", "MG projectile setup complete.",
                "MG unlockable setup complete.", "Passives enabled.", "MG skill setup complete.", "MG hook setup complete. Time for gaming..." };
            // World.Load captures Console.Out during Awake. Only lines starting with "MG" or
            // "Passives" are kept, and they must appear in exactly this order.
            Assert.Equal(steps, World.Log.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("MG") || l.StartsWith("Passives")));
        }

        [Fact]
        public void ConfigFileHoldsEverySettingWithItsDefault()
        {
            string text = File.ReadAllText(FMCBase.FMConfig.ConfigFilePath);
            // Each setting is written as a "# Default value:" comment followed by its key line, so
            // counting that pair gives 27 settings.
            Assert.Equal(27, Regex.Matches(text, @"# Default value: .*\n.* = ").Count);
            // The default stays false in the comment, while the value GameTest wrote (true) is
            // kept.
            Assert.Contains("# Default value: false\nRevert Double Tap AS = true", text);
            Assert.Contains("[Modded]", text);
        }

        [Fact]
        public void ChangedSettingTakesEffectOnTheNextLoad() => World.Isolated(typeof(PluginTests), nameof(LoadWithoutHeavyTap));

        private static void LoadWithoutHeavyTap()
        {
            World.Load("[Modded]", "Enable Heavy Tap = false");
            var skills = FMCBase.commandoBodyPrefab.GetComponentsInChildren<GenericSkill>();
            // With Heavy Tap disabled, the primary family holds only the game's two variants.
            Assert.Equal(new[] { "COMMANDO_PRIMARY_NAME", "COMMANDO_PRIMARY_ALT2_NAME" }, skills[0].skillFamily.variants.Select(v => v.skillDef.skillName));
            Assert.Equal(4, skills.Length);
            Assert.Contains("Enable Heavy Tap = false", File.ReadAllText(FMCBase.FMConfig.ConfigFilePath));
        }

        [Fact]
        public void ContentPackHandsTheGameTheProjectilesAndUnlockables()
        {
            Assert.Equal(new[] { FMCBase.PlasmaOrbPF, FMCBase.MicroMissile }, ContentManager.projectilePrefabs);
            // The pack must carry all seven unlockables, in the same order as UnlockableSetup's
            // list.
            Assert.Equal(7, ContentManager.unlockableDefs.Length);
            Assert.Equal(UnlockableSetup.unlockableDefs, ContentManager.unlockableDefs);
            Assert.Contains(FMCBase.SweepUnlockDef, ContentManager.unlockableDefs);
        }
    }
}
