/*
 * Turns each ModdedUnlockable subclass into an UnlockableDef and an AchievementDef. AddUnlockable
 * reads one instance's data, keeps the unlockable in unlockableDefs and queues the achievement
 * definition, and its first call hooks AchievementManager.CollectAchievementDefs. When the game
 * collects achievements, the hook copies every queued definition into the game's map and then lets
 * the game's own collection run. A definition therefore reaches that map only if AddUnlockable ran
 * for it before that collection.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace CalraTec.Achievements
{
    /// <summary>
    /// Builds each achievement's unlockable and definition. The unlockables go to the game in the
    /// content pack, and the definitions when the game collects its achievements.
    /// </summary>
    internal static class UnlockableSetup
    {
        internal static List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        private static readonly List<AchievementDef> achievementDefs = new List<AchievementDef>();
        private static bool hooked;

        internal static UnlockableDef AddUnlockable<T>(bool serverTracked) where T : ModdedUnlockable, new()
        {
            // This instance is only read for its data here and is not kept.
            T data = new T();
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockableDef.cachedName = data.UnlockableIdentifier;
            unlockableDef.nameToken = data.UnlockableNameToken;
            unlockableDef.achievementIcon = data.Sprite;
            unlockableDef.getHowToUnlockString = data.GetHowToUnlock;
            unlockableDef.getUnlockedString = data.GetUnlocked;
            unlockableDefs.Add(unlockableDef);

            achievementDefs.Add(new AchievementDef
            {
                identifier = data.AchievementIdentifier,
                unlockableRewardIdentifier = data.UnlockableIdentifier,
                prerequisiteAchievementIdentifier = data.PrerequisiteUnlockableIdentifier,
                nameToken = data.AchievementNameToken,
                descriptionToken = data.AchievementDescToken,
                achievedIcon = data.Sprite,
                type = typeof(T)
            });

            // One hook hands every definition added so far to the game.
            if (!hooked)
            {
                // The flag is set before subscribing, so every later call only adds to the lists,
                // and the single hook reads them when collection runs.
                hooked = true;
                On.RoR2.AchievementManager.CollectAchievementDefs += CollectAchievementDefs;
            }
            return unlockableDef;
        }

        private static void CollectAchievementDefs(On.RoR2.AchievementManager.orig_CollectAchievementDefs orig, Dictionary<string, AchievementDef> map)
        {
            foreach (AchievementDef achievementDef in achievementDefs)
            {
                // Assigning by key rather than with Add means a duplicate identifier replaces the
                // entry already there instead of throwing.
                map[achievementDef.identifier] = achievementDef;
            }
            orig(map);
        }
    }
}
