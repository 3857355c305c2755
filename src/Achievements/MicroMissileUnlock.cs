/*
 * Grants a Commando achievement once the local user's inventory holds at least requirement items,
 * summed over seven item types. While the body requirement is met, it follows the local user's
 * master through onMasterChanged. SetCurrentInventory moves the single onInventoryChanged
 * subscription to the current inventory and re-evaluates at once. When the requirement breaks, or
 * on uninstall, it detaches from both events.
 */
using System;
using RoR2;
using RoR2.Achievements;
using UnityEngine;

namespace CalraTec.Achievements
{
    internal class MicroMissileUnlock : ModdedUnlockable
    {
        public override string AchievementIdentifier { get; } = "CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "CALRATEC_MICROMISSILEUNLOCK_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "CommandoNonLunarEndurance";
        public override string AchievementNameToken { get; } = "CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "CALRATEC_MICROMISSILEUNLOCK_UNLOCKABLE_NAME";

        public override Sprite Sprite => FMCBase.Icons.LoadAsset<Sprite>("MicroMissile");

        public override Func<string> GetHowToUnlock { get; } = () => Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_DESC")
        });

        public override Func<string> GetUnlocked { get; } = () => Language.GetStringFormatted("UNLOCKED_FORMAT", new object[]
        {
			Language.GetString("CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_NAME"),
			Language.GetString("CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_DESC")
        });

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(FMCBase.commandoBodyPrefab);
        }

        /// <summary>
        /// Counts are summed across the item types, so 4 Behemoth, 3 Missile and 3 StickyBomb give
        /// 10 and meet this.
        /// </summary>
        private readonly int requirement = 10;

        /// <summary>
        /// The inventory whose change event is currently subscribed, or null when none is.
        /// </summary>
        private Inventory currentInventory;

        public override void OnInstall()
        {
            base.OnInstall();
        }

        public override void OnUninstall()
        {
            // Releases the inventory subscription before the base class tears down.
            SetCurrentInventory(null);
            base.OnUninstall();
        }

        private void SetCurrentInventory(Inventory newInventory)
        {
            // When the inventory has not changed, including null to null, this returns early,
            // which avoids a double subscription and a redundant re-check.
            if (this.currentInventory == newInventory)
            {
                return;
            }
            // The old inventory is unsubscribed first, so it stops calling OnInventoryChanged
            // after being replaced.
            if (this.currentInventory)
            {
                this.currentInventory.onInventoryChanged -= this.OnInventoryChanged;
            }
            this.currentInventory = newInventory;
            if (this.currentInventory)
            {
                this.currentInventory.onInventoryChanged += this.OnInventoryChanged;
                // Evaluates right away, so items already held count without waiting for the next
                // change.
                this.OnInventoryChanged();
            }
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            base.localUser.onMasterChanged += UpdateInventory;
            // Called immediately because the master may already exist before any onMasterChanged
            // fires.
            UpdateInventory();
        }

        public override void OnBodyRequirementBroken()
        {
            base.localUser.onMasterChanged -= UpdateInventory;
            SetCurrentInventory(null);
            base.OnBodyRequirementBroken();
        }

        private void UpdateInventory()
        {
            Inventory inventory = null;
            // With no master controller the inventory stays null, which detaches any current
            // subscription.
            if (base.localUser.cachedMasterController)
            {
                inventory = base.localUser.cachedMasterController.master.inventory;
            }
            SetCurrentInventory(inventory);
        }

        private void OnInventoryChanged()
        {
            // This is only reached through the subscription or from SetCurrentInventory, both of
            // which need currentInventory to be non-null.
            int BehemothCount = currentInventory.GetItemCount(RoR2Content.Items.Behemoth);
            int MissileCount = currentInventory.GetItemCount(RoR2Content.Items.Missile);
            int StickyBombCount = currentInventory.GetItemCount(RoR2Content.Items.StickyBomb);
            int FireRingCount = currentInventory.GetItemCount(RoR2Content.Items.FireRing);
            int ExplodeOnDeathCount = currentInventory.GetItemCount(RoR2Content.Items.ExplodeOnDeath);
            int IgniteOnKillCount = currentInventory.GetItemCount(RoR2Content.Items.IgniteOnKill);
            int FireworkCount = currentInventory.GetItemCount(RoR2Content.Items.Firework);

            if (this.requirement <= BehemothCount + MissileCount + StickyBombCount + FireRingCount + ExplodeOnDeathCount + IgniteOnKillCount + FireworkCount)
            {
                // Grant runs on every inventory change once the total reaches the requirement.
                base.Grant();
            }
        }
    }
}
