using RoR2.Achievements;
using System;
using UnityEngine;

namespace CalraTec.Achievements
{
    /// <summary>
    /// Base of the mod's achievements: the game tracks each one as an achievement, and its data
    /// builds the unlockable and the achievement definition in UnlockableSetup.
    /// </summary>
    internal abstract class ModdedUnlockable : BaseAchievement, IUnlockableData
    {
        public abstract string AchievementIdentifier { get; }
        public abstract string UnlockableIdentifier { get; }
        public abstract string AchievementNameToken { get; }
        public abstract string PrerequisiteUnlockableIdentifier { get; }
        public abstract string UnlockableNameToken { get; }
        public abstract string AchievementDescToken { get; }
        public abstract Sprite Sprite { get; }
        public abstract Func<string> GetHowToUnlock { get; }
        public abstract Func<string> GetUnlocked { get; }
    }
}
