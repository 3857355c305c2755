/*
 * Grants a Commando achievement when a teleporter charges on a stage with stageOrder 3 and the
 * local Commando has not yet used its primary skill in the run. PrimaryCheck hooks
 * CharacterBody.OnSkillActivated to count primary activations in skillUseCount. The run start and
 * run destroy events reset that count to zero. OnTeleporterCharged then calls Stage3Check, which
 * reads the count and the stage. OnInstall attaches all four handlers and OnUninstall removes
 * them.
 */
using R2API;
using RoR2;
using UnityEngine.Networking;
using RoR2.Achievements;
using System;
using UnityEngine;

namespace CalraTec.Achievements
{
    internal class HeavyPistolUnlock : ModdedUnlockable
    {
        public override string AchievementIdentifier { get; } = "CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "CALRATEC_HEAVYTAPUNLOCK_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "CompleteTeleporter";
        public override string AchievementNameToken { get; } = "CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "CALRATEC_HEAVYTAPUNLOCK_UNLOCKABLE_NAME";

        public override Sprite Sprite => FMCBase.Icons.LoadAsset<Sprite>("HeavyTap");

        public override Func<string> GetHowToUnlock { get; } = () => Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_DESC")
        });

        public override Func<string> GetUnlocked { get; } = () => Language.GetStringFormatted("UNLOCKED_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_DESC")
        });


        /// <summary>
        /// A per-instance counter of primary activations; only whether it is zero matters for
        /// granting.
        /// </summary>
        private int skillUseCount = 0;

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(FMCBase.commandoBodyPrefab);
        }

        private void PrimaryCheck(On.RoR2.CharacterBody.orig_OnSkillActivated orig, RoR2.CharacterBody self, RoR2.GenericSkill skill)
        {
            // Only the local user's own body counts; another player's primary does not.
            bool isLocalCommando = (self == localUser.cachedBody && self.bodyIndex == this.LookUpRequiredBodyIndex() && self.teamComponent.teamIndex == TeamIndex.Player); // check if character is a Commando
            // The team check also limits counting to the Player team.
            if (isLocalCommando)
            {
                bool isPrimary = (skill == self.skillLocator.primary); // Check if it's the primary
                if (isPrimary)
                {
                    // The log fires only once per run, on the first primary use, because the count
                    // stays above zero afterwards.
                    bool isFirstUse = (skillUseCount == 0); // Check if it's the first
                    if (isFirstUse)
                    {
                        Debug.Log("DEBUG: Tapped Out failed...");
                    }
                    skillUseCount++;
                }
            }
            // The original is always called, so the skill activates whether or not it was counted.
            orig(self, skill);
        }

        private void Stage3Check()
        {
            if (Run.instance)
            {
                // An exact type match, so runs of any Run subclass never grant.
                if (Run.instance.GetType() == typeof(Run))
                {
                    SceneDef scene = SceneCatalog.GetSceneDefForCurrentScene();
                    if (scene == null)
                    {
                        // Without a scene def there is no stageOrder to test, so the check ends
                        // without granting.
                        return;
                    }
                    // For example, a count of 0 on a stage with stageOrder 3 grants, while a count
                    // of 1 or stageOrder 4 does not.
                    if ((this.skillUseCount == 0) && (scene.stageOrder == 3) && (this.meetsBodyRequirement))
                    {
                        this.Grant();
                    }
                }
            }
        }

        /// <summary>
        /// The Run parameter is ignored; it is there only to fit the delegate of the two run
        /// events.
        /// </summary>
        private void ResetSkillUseCount(Run obj)
        {
            this.skillUseCount = 0;
        }

        private void OnTeleporterCharged(TeleporterInteraction teleporter)
        {
            // meetsBodyRequirement is tested here and again inside Stage3Check.
            if (this.meetsBodyRequirement)
            {
                Stage3Check();
            }
        }

        public override void OnInstall()
        {
            base.OnInstall();
            // The count is reset at both run start and run destroy, so each new run begins at
            // zero.
            Run.onRunStartGlobal += ResetSkillUseCount;
            Run.onRunDestroyGlobal += ResetSkillUseCount;
            On.RoR2.CharacterBody.OnSkillActivated += PrimaryCheck;
            TeleporterInteraction.onTeleporterChargedGlobal += OnTeleporterCharged;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            Run.onRunStartGlobal -= ResetSkillUseCount;
            Run.onRunDestroyGlobal -= ResetSkillUseCount;
            On.RoR2.CharacterBody.OnSkillActivated -= PrimaryCheck;
            TeleporterInteraction.onTeleporterChargedGlobal -= OnTeleporterCharged;
        }
    }
}
