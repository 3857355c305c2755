/*
 * Grants a Commando achievement for reaching a teleporter charge quickly. BeamCheck runs on every
 * global teleporter-charged event, but only while the base class reports the body requirement met,
 * because the subscription is added and removed in OnBodyRequirementMet and
 * OnBodyRequirementBroken. It checks the stage count, the player's survival, the difficulty and
 * the run stopwatch.
 */
using R2API;
using RoR2;
using UnityEngine.Networking;
using RoR2.Achievements;
using System;
using UnityEngine;

namespace CalraTec.Achievements
{
    internal class BeamPistolUnlock : ModdedUnlockable
    {
        public override string AchievementIdentifier { get; } = "CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "CALRATEC_BEAMTAPUNLOCK_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "CompleteTeleporter";
        public override string AchievementNameToken { get; } = "CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "CALRATEC_BEAMTAPUNLOCK_UNLOCKABLE_NAME";

        public override Sprite Sprite => FMCBase.Icons.LoadAsset<Sprite>("BeamTap");

        public override Func<string> GetHowToUnlock { get; } = () => Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_DESC")
        });

        public override Func<string> GetUnlocked { get; } = () => Language.GetStringFormatted("UNLOCKED_FORMAT", new object[]
        {
						Language.GetString("CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_NAME"),
						Language.GetString("CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_DESC")
        });

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(FMCBase.commandoBodyPrefab);
        }

        /// <summary>
        /// Seconds on the run stopwatch, so 1350 is 22.5 minutes.
        /// </summary>
        private static readonly float timeRequirement = 1350;
        /// <summary>
        /// Static, so every instance shares it. It is set only on grant and never cleared here, and
        /// once set it silences the failure log.
        /// </summary>
        private static bool achieveCheck = false;

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            TeleporterInteraction.onTeleporterChargedGlobal += BeamCheck;
        }

        public override void OnBodyRequirementBroken()
        {
            // The handler is removed before the base call, the reverse of the order used in
            // OnBodyRequirementMet.
            TeleporterInteraction.onTeleporterChargedGlobal -= BeamCheck;
            base.OnBodyRequirementBroken();
        }

        private void BeamCheck(TeleporterInteraction teleporter)
        {
            // With stageClearCount exactly 4, only a charge after four cleared stages qualifies;
            // any other stage skips straight to the failure-log check.
            bool runConditionsMet = Run.instance.stageClearCount == 4 && isUserAlive && Run.instance.difficultyCoefficient >= 1f; // Check run conditions
            if (runConditionsMet)
            {
                // The comparison is strict: a stopwatch of 1349.9 passes and 1350 fails.
                bool beatTimeLimit = Run.instance.GetRunStopwatch() < timeRequirement; // Stopwatch check
                if (beatTimeLimit)
                {
                    achieveCheck = true;
                    Grant();
                }
            }

            // This runs on every charge whether or not the run conditions held, so the message
            // repeats on later charges until achieveCheck becomes true.
            if (Run.instance.GetRunStopwatch() >= timeRequirement && !achieveCheck)
            {
                Debug.Log("Blitz challenge failed...");
            }
        }
    }
}
