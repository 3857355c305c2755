/*
 * Grants a Commando achievement when a chat message whose text equals flameUnlockCode is built
 * while the most recent scene is "frozenwall". OnInstall wraps
 * Chat.UserChatMessage.ConstructChatString with ChatCheck through an On hook, and OnUninstall
 * unwraps it. ChatCheck inspects each message and then always defers to the original method, so
 * the chat output is the same whether or not it grants.
 */
using R2API;
using RoR2;
using RoR2.Achievements;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace CalraTec.Achievements
{
    internal class FlareRoundUnlock : ModdedUnlockable
    {
        public override string AchievementIdentifier { get; } = "CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "CALRATEC_FLAREROUNDUNLOCK_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "BurnToDeath";
        public override string AchievementNameToken { get; } = "CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "CALRATEC_FLAREROUNDUNLOCK_UNLOCKABLE_NAME";

        public override Sprite Sprite => FMCBase.Icons.LoadAsset<Sprite>("dingergisbar");

        public override Func<string> GetHowToUnlock { get; } = () => Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_DESC")
        });

        public override Func<string> GetUnlocked { get; } = () => Language.GetStringFormatted("UNLOCKED_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_DESC")
        });


        /// <summary>
        /// Compared with ==, so the message must match this text exactly, including case, with
        /// nothing else around it.
        /// </summary>
        private readonly string flameUnlockCode = "DINGERGISBAR";

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(FMCBase.commandoBodyPrefab);
        }

        public override void OnInstall()
        {
            base.OnInstall();
            On.RoR2.Chat.UserChatMessage.ConstructChatString += ChatCheck;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            On.RoR2.Chat.UserChatMessage.ConstructChatString -= ChatCheck;
        }

        private string ChatCheck(On.RoR2.Chat.UserChatMessage.orig_ConstructChatString orig, RoR2.Chat.UserChatMessage self)
        {
            // Uses the Unity object bool test, so a null or destroyed sender skips the check and
            // goes straight to the original method.
            if (self.sender)
            {
                if (meetsBodyRequirement)
                {
                    // The sender is never compared with the local user, so a matching message from
                    // any player with a body counts while the local user meets the body
                    // requirement.
                    NetworkUser networkUser = self.sender.GetComponent<NetworkUser>();
                    // The scene def is looked up again on each message.
                    SceneDef frozenWallSceneDef = SceneCatalog.GetSceneDefFromSceneName("frozenwall");
                    bool senderHasBody = networkUser != null && self.text != null && self.sender != null && networkUser.GetCurrentBody() != null;
                    if (senderHasBody && self.text == flameUnlockCode && SceneCatalog.mostRecentSceneDef == frozenWallSceneDef)
                    {
                        this.Grant();
                    }
                }
            }

            // The original method's string is returned unchanged in every branch.
            return orig(self);
        }
    }
}
