/*
 * Describes the data an unlockable exposes: identifiers and language tokens for its achievement
 * and reward, an icon, and delegates that build its display text.
 */
using System;
using UnityEngine;

namespace CalraTec.Achievements
{
    internal interface IUnlockableData
    {
        string AchievementIdentifier { get; }
        string UnlockableIdentifier { get; }
        string AchievementNameToken { get; }
        string PrerequisiteUnlockableIdentifier { get; }

        string UnlockableNameToken { get; }
        string AchievementDescToken { get; }

        Sprite Sprite { get; }

        Func<string> GetHowToUnlock { get; }
        Func<string> GetUnlocked { get; }

    }
}
