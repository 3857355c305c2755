/*
 * While installed, this achievement hooks the Commando barrage state's exit and checks the bullet
 * count there before calling the game's own exit logic. OnInstall and OnUninstall add and remove
 * the same handler, so the check is active only between those two calls.
 */
using R2API;
using RoR2;
using System;
using UnityEngine;

namespace CalraTec.Achievements
{
    /// <summary>
    /// Grants its unlock when the local user's Commando ends a barrage after at least twenty
    /// shots, counted by the barrage state itself.
    /// </summary>
    class SweepBarrageUnlock : ModdedUnlockable
    {
        public override string AchievementIdentifier { get; } = "CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "CALRATEC_SWEEPBARRAGEUNLOCK_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "";
        public override string AchievementNameToken { get; } = "CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "CALRATEC_SWEEPBARRAGEUNLOCK_UNLOCKABLE_NAME";
        /// <summary>
        /// Loads the icon from the asset bundle each time the property is read; no result is
        /// cached.
        /// </summary>
        public override Sprite Sprite { get => FMCBase.Icons.LoadAsset<Sprite>("sweepbarrage"); }
        /// <summary>
        /// The lambda looks up the language strings when it is called, not when the object is
        /// built, so the text follows the language in use at that time.
        /// </summary>
        public override Func<string> GetHowToUnlock { get; } = (() => RoR2.Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", new object[]
        {
            RoR2.Language.GetString("CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_NAME"), RoR2.Language.GetString("CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_DESC")
        }));
        public override Func<string> GetUnlocked { get; } = (() => RoR2.Language.GetStringFormatted("UNLOCKED_FORMAT", new object[]
        {
            RoR2.Language.GetString("CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_NAME"),
            RoR2.Language.GetString("CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_DESC")
        }));
        public override BodyIndex LookUpRequiredBodyIndex()
        {
            // Finds the catalog index of the Commando body prefab that FMCBase holds.
            return BodyCatalog.FindBodyIndex(FMCBase.commandoBodyPrefab);
        }

        public override void OnInstall()
        {
            base.OnInstall();
            On.EntityStates.Commando.CommandoWeapon.FireBarrage.OnExit += CheckCount;

        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            // Removes the same method reference added in OnInstall, so FireBarrage exits stop
            // calling CheckCount after uninstall.
            On.EntityStates.Commando.CommandoWeapon.FireBarrage.OnExit -= CheckCount;
        }

        public void CheckCount(On.EntityStates.Commando.CommandoWeapon.FireBarrage.orig_OnExit orig, EntityStates.Commando.CommandoWeapon.FireBarrage self)
        {
            // Read on exit so bulletCount is the barrage's final total; exactly 20 qualifies. Only
            // the local user's own Commando counts.
            if (self.bulletCount >= 20 && meetsBodyRequirement && self.outer.commonComponents.characterBody == localUser.cachedBody)
            {
                Grant();
            }
            // The original OnExit runs after the check whether or not the unlock is granted, so
            // the barrage still exits normally.
            orig.Invoke(self);
        }
    }
}
