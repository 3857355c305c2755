/*
 * Defines an achievement for the Commando body whose condition is tested on kills. The
 * ModdedUnlockable base reads its identifiers, tokens, icon and two text delegates. OnInstall
 * attaches CheckDeath to the global character-death event and OnUninstall detaches it. CheckDeath
 * then filters each death down to the one victim/attacker pairing that grants.
 */
using R2API;
using RoR2;

using RoR2.Achievements;
using System;
using UnityEngine;

namespace CalraTec.Achievements
{
    /// <summary>
    /// Granted when the local user's Commando kills the base game's Commando, checked on every
    /// death event in the game.
    /// </summary>
    internal class AdrenalineUnlock : ModdedUnlockable
    {
        public override string AchievementIdentifier { get; } = "CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "CALRATEC_ADRENALINEUNLOCK_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "";
        public override string AchievementNameToken { get; } = "CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "CALRATEC_ADRENALINEUNLOCK_UNLOCKABLE_NAME";

        /// <summary>
        /// The icon is loaded from the asset bundle on every read of Sprite, not cached here.
        /// </summary>
        public override Sprite Sprite => FMCBase.Icons.LoadAsset<Sprite>("SecondWind");

        /// <summary>
        /// The lambda runs on each call, so the text uses whichever language is current; the name
        /// and description strings fill the format's two placeholders.
        /// </summary>
        public override Func<string> GetHowToUnlock { get; } = () => Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_DESC")
        });

        public override Func<string> GetUnlocked { get; } = () => Language.GetStringFormatted("UNLOCKED_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_DESC")
        });


        /// <summary>
        /// Gives the base class the catalog index of the mod's Commando prefab, which it compares
        /// with the local user's body to maintain meetsBodyRequirement.
        /// </summary>
        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(FMCBase.commandoBodyPrefab);
        }

        public override void OnInstall()
        {
            base.OnInstall();
            // This must stay paired with the removal in OnUninstall, or CheckDeath keeps firing
            // after the achievement is removed.
            GlobalEventManager.onCharacterDeathGlobal += CheckDeath;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            GlobalEventManager.onCharacterDeathGlobal -= CheckDeath;
        }

        public void CheckDeath(DamageReport report)
        {
            {
                if (report != null)
                {
                    // Deaths with no attacker body, such as environmental kills, stop here because
                    // both bodies are compared below.
                    if (report.victimBody != null && report.attackerBody != null)
                    {
                        // The victim is matched by the body name "CommandoBody", while the
                        // attacker is matched against the mod's prefab, so these are two separate
                        // lookups.
                        if (report.victimBodyIndex == BodyCatalog.FindBodyIndex("CommandoBody") && meetsBodyRequirement)
                        {
                            // Only the local user's own body counts as the attacker.
                            if (report.attackerBody == localUser.cachedBody && BodyCatalog.FindBodyIndex(report.attackerBody) == BodyCatalog.FindBodyIndex(FMCBase.commandoBodyPrefab))
                            {
                                // Nothing local guards repeats, so Grant runs on every kill that
                                // matches.
                                Grant();
                            }
                        }
                    }
                }
            }
        }
    }
}
