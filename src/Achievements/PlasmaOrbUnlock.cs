/*
 * Grants a Commando achievement when ArenaMissionController raises onBeatArena after at least five
 * cleared stages. The local user must be alive, the difficulty coefficient at least 1, the run an
 * exact Run instance, and the body requirement met. OnInstall attaches ArenaCheck to the event and
 * OnUninstall detaches it.
 */
using R2API;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Achievements;

namespace CalraTec.Achievements
{
    internal class PlasmaOrbUnlock : ModdedUnlockable
    {
        public override string AchievementIdentifier { get; } = "CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "CALRATEC_PLASMAORBUNLOCK_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "LoopOnce";
        public override string AchievementNameToken { get; } = "CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "CALRATEC_PLASMAORBUNLOCK_UNLOCKABLE_NAME";

        public override Sprite Sprite => FMCBase.Icons.LoadAsset<Sprite>("sparkchaser");

        public override Func<string> GetHowToUnlock { get; } = () => Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_DESC")
        });

        public override Func<string> GetUnlocked { get; } = () => Language.GetStringFormatted("UNLOCKED_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_DESC")
        });

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(FMCBase.commandoBodyPrefab);
        }

        private void ArenaCheck()
        {
            // For example, five or more cleared stages pass and four fail; the difficulty needs a
            // coefficient of at least 1.
            bool runConditionsMet = Run.instance.stageClearCount >= 5 && isUserAlive && Run.instance.difficultyCoefficient >= 1f;

            if (Run.instance) 
            {
                // An exact type match, so runs of any Run subclass are excluded.
                if(Run.instance.GetType() == typeof(Run))
                {
                    SceneDef scene = SceneCatalog.GetSceneDefForCurrentScene();
                    // A null scene def ends the check without granting.
                    if(scene == null)
                    {
                        return;
                    }

                    // Both the local body requirement and the run conditions must hold at the
                    // moment the arena is beaten.
                    if(meetsBodyRequirement && runConditionsMet)
                    {
                        Grant();
                    }
                }
            }
        }

        public override void OnInstall()
        {
            base.OnInstall();
            // This must stay paired with the removal in OnUninstall so ArenaCheck does not outlive
            // the achievement.
            RoR2.ArenaMissionController.onBeatArena += this.ArenaCheck;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            RoR2.ArenaMissionController.onBeatArena -= this.ArenaCheck;
        }
    }
}
