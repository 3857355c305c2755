// Stand-in for the game's achievements (RoR2.Achievements): an achievement installed for a local
// user, whose body requirement follows the user's current body, and whose grant goes into the
// user's profile once, with its unlockable.
namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        public UserProfile userProfile;
        public AchievementDef achievementDef;
        public bool meetsBodyRequirement { get; private set; }
        public bool isUserAlive => localUser.cachedBody && localUser.cachedBody.healthComponent.alive;

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;

        public virtual void OnInstall()
        {
            localUser.onBodyChanged += UpdateBodyRequirement;
            UpdateBodyRequirement();
        }

        public virtual void OnUninstall()
        {
            localUser.onBodyChanged -= UpdateBodyRequirement;
            if (!meetsBodyRequirement) return;
            meetsBodyRequirement = false;
            OnBodyRequirementBroken();
        }

        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }

        private void UpdateBodyRequirement()
        {
            var required = LookUpRequiredBodyIndex();
            bool meets = required == BodyIndex.None || (localUser.cachedBody && localUser.cachedBody.bodyIndex == required);
            if (meets == meetsBodyRequirement) return;
            meetsBodyRequirement = meets;
            if (meets) OnBodyRequirementMet();
            else OnBodyRequirementBroken();
        }

        public void Grant()
        {
            if (userProfile.HasAchievement(achievementDef.identifier)) return;
            userProfile.achievements.Add(achievementDef.identifier);
            var unlockable = UnlockableCatalog.GetUnlockableDef(achievementDef.unlockableRewardIdentifier);
            if (unlockable && !userProfile.HasUnlockable(unlockable)) userProfile.unlockables.Add(unlockable);
        }
    }
}
