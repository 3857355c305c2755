/*
 * Checks each achievement through the game events it reacts to, then checks that the matching
 * skill variant becomes choosable. Every test calls Play first, so that Run.instance, the user's
 * master and the current scene exist. It then drives events such as skill use, teleporter
 * charging, item pickups, kills, chat and the arena's end, and reads the result from the user's
 * profile through Granted. Choosable builds a separate run and body that ask for one variant, and
 * looks for it among that body's skills. The last test runs through World.Isolated, which loads
 * the plugin with achievements turned off.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace CalraTec.Tests
{
    /// <summary>The seven achievements, played as Commando through the game's events.</summary>
    public class AchievementTests : GameTest
    {
        private const string CommandoBody = "prefabs/characterbodies/CommandoBody";
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own newly
        /// signed-in user and profile.
        /// </summary>
        private readonly LocalUser user;

        /// <summary>Signs a new user in once the plugin is loaded, so the user tracks its achievements.</summary>
        public AchievementTests() => user = LocalUserManager.AddUser(new UserProfile());

        /// <summary>Starts a run on the scene, then spawns the user's Commando in it.</summary>
        private CharacterBody Play(string scene = "golemplains", int stagesCleared = 0)
        {
            // The master is handed to the user before the body spawns. The run and the scene are
            // set before the caller fires any event. With stagesCleared = 4, the next teleporter
            // is the fifth, which the Blitz test relies on.
            var master = World.Master(CommandoBody, TeamIndex.Player);
            user.SetMaster(master);
            var run = new GameObject("Run").AddComponent<Run>();
            run.stageClearCount = stagesCleared;
            // The scene is chosen by setting the catalog's most recent scene directly; later tests
            // switch scenes mid-run the same way.
            SceneCatalog.mostRecentSceneDef = SceneCatalog.GetSceneDefFromSceneName(scene);
            return master.SpawnBody(World.Origin, Quaternion.identity);
        }

        /// <summary>Whether a new run lets the user's Commando start with the chosen skill.</summary>
        private static bool Choosable(LocalUser user, string skillName)
        {
            var master = World.Master(CommandoBody, TeamIndex.Player, skillName);
            user.SetMaster(master);
            var run = new GameObject("Run").AddComponent<Run>();
            // The body spawns 500 units behind the origin, away from the bodies the tests place
            // around it.
            var body = master.SpawnBody(World.Origin + new Vector3(0, 0, -500), Quaternion.identity);
            Object.Destroy(run.gameObject);
            // The answer comes from the spawned body's GenericSkill components, matched by
            // skillDef.skillName, not from the profile.
            return body.GetComponentsInChildren<GenericSkill>().Any(s => s.skillDef.skillName == skillName);
        }

        private bool Granted(UnlockableDef unlockable) => user.userProfile.HasUnlockable(unlockable);

        private static void ChargeTeleporter() => new GameObject("Teleporter").AddComponent<TeleporterInteraction>().FinishCharging();

        [Fact]
        public void TappedOutNeedsStageThreeWithoutPrimaryUse()
        {
            Assert.False(Choosable(user, "COMMANDO_PRIMARY_ALT1_NAME"));
            // In a first run on frozenwall, the user's Commando fires its primary, and charging
            // the teleporter then grants nothing.
            Play("frozenwall").skillLocator.primary.ExecuteIfReady();
            ChargeTeleporter();
            Assert.False(Granted(FMCBase.HeavyUnlockDef));
            // The first run is destroyed, so the second Play starts a new run without that primary
            // use.
            Object.Destroy(Run.instance.gameObject);
            Play("frozenwall");
            // Another player's Commando firing its primary does not block the grant, so only the
            // user's own shots count against it.
            Assert.True(World.Commando(World.Origin + new Vector3(50, 0, 0)).skillLocator.primary.ExecuteIfReady());
            ChargeTeleporter();
            Assert.True(Granted(FMCBase.HeavyUnlockDef));
            Assert.Contains("CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_ID", user.userProfile.achievements);
            Assert.True(Choosable(user, "COMMANDO_PRIMARY_ALT1_NAME"));
        }

        [Fact]
        public void BlitzNeedsTheFifthTeleporterBefore1350Seconds()
        {
            // With four stages cleared, this teleporter is the fifth. At 1400 seconds it grants
            // nothing and at 1300 it grants the unlock, so the limit of 1350 lies between them.
            Play(stagesCleared: 4);
            Run.instance.runStopwatch = 1400f;
            ChargeTeleporter();
            Assert.False(Granted(FMCBase.BeamUnlockDef));
            Run.instance.runStopwatch = 1300f;
            ChargeTeleporter();
            Assert.True(Granted(FMCBase.BeamUnlockDef));
            Assert.True(Choosable(user, "COMMANDO_PRIMARY_ALT2_NAME"));
        }

        [Fact]
        public void BakuretsuNeedsTenExplosiveItems()
        {
            var inventory = Play().master.inventory;
            // Missiles, sticky bombs and fireworks all count: 4 + 3 + 2 = 9 items grant nothing,
            // and the tenth, one more Firework, grants the unlock.
            inventory.GiveItem(RoR2Content.Items.Missile, 4);
            inventory.GiveItem(RoR2Content.Items.StickyBomb, 3);
            inventory.GiveItem(RoR2Content.Items.Firework, 2);
            Assert.False(Granted(FMCBase.MislUnlockDef));
            inventory.GiveItem(RoR2Content.Items.Firework);
            Assert.True(Granted(FMCBase.MislUnlockDef));
            Assert.True(Choosable(user, "COMMANDO_SECONDARY_ALT2_NAME"));
        }

        [Fact]
        public void JustAYoungGunNeedsAnEnemyCommandoKilled()
        {
            var body = Play();
            // Killing an ordinary enemy, or another player killing an enemy Commando, leaves the
            // unlock ungranted; only the user's body killing an enemy Commando grants it.
            World.Enemy(World.Origin + new Vector3(0, 0, 10)).healthComponent.TakeDamage(new DamageInfo { attacker = body.gameObject, damage = 1000f });
            var otherPlayer = World.Commando(World.Origin + new Vector3(50, 0, 0));
            World.Enemy(World.Origin + new Vector3(50, 0, 10), CommandoBody).healthComponent.TakeDamage(new DamageInfo { attacker = otherPlayer.gameObject, damage = 1000f });
            Assert.False(Granted(FMCBase.AdrUnlockDef));
            World.Enemy(World.Origin + new Vector3(0, 0, 10), CommandoBody).healthComponent.TakeDamage(new DamageInfo { attacker = body.gameObject, damage = 1000f });
            Assert.True(Granted(FMCBase.AdrUnlockDef));
            Assert.True(Choosable(user, "FMC_PASSIVE_ADRENALINE"));
        }

        [Fact]
        public void AxiomVergeNeedsTheCodeTypedOnFrozenwall()
        {
            Play("frozenwall");
            // Sends a chat line from the user's network user and returns the built chat string;
            // the first check shows that the typed text comes back unchanged.
            string Say(string text) => new Chat.UserChatMessage { sender = user.currentNetworkUser.gameObject, text = text }.ConstructChatString();
            Assert.Equal("dingergisbar", Say("dingergisbar"));
            // The scene is switched within the same run: the code typed on golemplains grants
            // nothing, and the same code on frozenwall grants the unlock.
            SceneCatalog.mostRecentSceneDef = SceneCatalog.GetSceneDefFromSceneName("golemplains");
            Say("DINGERGISBAR");
            Assert.False(Granted(FMCBase.FlareUnlockDef));
            SceneCatalog.mostRecentSceneDef = SceneCatalog.GetSceneDefFromSceneName("frozenwall");
            Say("DINGERGISBAR");
            Assert.True(Granted(FMCBase.FlareUnlockDef));
            Assert.True(Choosable(user, "COMMANDO_SECONDARY_ALT3_NAME"));
        }

        [Fact]
        public void JudgementNeedsTheArenaBeatenAfterFiveStages()
        {
            // Beating the arena with four stages cleared grants nothing; once the count is raised
            // to five, beating it again grants the unlock.
            Play("arena", 4);
            ArenaMissionController.BeatArena();
            Assert.False(Granted(FMCBase.OrbUnlockDef));
            Run.instance.stageClearCount = 5;
            ArenaMissionController.BeatArena();
            Assert.True(Granted(FMCBase.OrbUnlockDef));
            Assert.True(Choosable(user, "COMMANDO_SPECIAL_ALT2_NAME"));
        }

        [Fact]
        public void MoreDakkaNeedsTwentyBulletsFromOneSuppressiveFire()
        {
            var body = Play();
            var otherPlayer = World.Commando(World.Origin + new Vector3(50, 0, 0));
            // Another player firing the special at 1.7 attack speed does not grant the user's
            // unlock.
            otherPlayer.baseAttackSpeed = 1.7f;
            otherPlayer.RecalculateStats();
            Assert.True(body.skillLocator.special.ExecuteIfReady());
            Assert.True(otherPlayer.skillLocator.special.ExecuteIfReady());
            World.Run(1.2f);
            Assert.False(Granted(FMCBase.SweepUnlockDef));
            // The user's special at base attack speed did not grant it either. At 1.7 the next use
            // does; that use comes after 7.5 seconds, when ExecuteIfReady confirms the special is
            // ready again.
            body.baseAttackSpeed = 1.7f;
            body.RecalculateStats();
            World.Run(7.5f);
            Assert.True(body.skillLocator.special.ExecuteIfReady());
            World.Run(1.2f);
            Assert.True(Granted(FMCBase.SweepUnlockDef));
            Assert.True(Choosable(user, "COMMANDO_SPECIAL_CONFG_NAME"));
        }

        /// <summary>
        /// Runs LoadWithoutAchievements through World.Isolated, since that method loads the plugin
        /// itself with its own settings.
        /// </summary>
        [Fact]
        public void WithoutAchievementsEveryVariantIsChoosable() => World.Isolated(typeof(AchievementTests), nameof(LoadWithoutAchievements));

        private static void LoadWithoutAchievements()
        {
            World.Load("[Modded]", "Toggle Achievements = false", "Toggle Passive = true");
            var variants = FMCBase.commandoBodyPrefab.GetComponentsInChildren<GenericSkill>().SelectMany(s => s.skillFamily.variants).ToArray();
            // With achievements off, all 15 variants across the Commando's skill families carry no
            // unlockableDef, and a brand-new user can pick a variant that otherwise needs an
            // unlock.
            Assert.Equal(15, variants.Length);
            Assert.All(variants, v => Assert.Null(v.unlockableDef));
            Assert.True(Choosable(LocalUserManager.AddUser(new UserProfile()), "COMMANDO_SPECIAL_CONFG_NAME"));
        }
    }
}
