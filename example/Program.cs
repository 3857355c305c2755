// The host's part: like BepInEx, load the plugin; like the game, load content, collect
// achievements and sign in a local user; then show the Commando's loadout and the config path.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using CalraTec;
using RoR2;
using UnityEngine;

string gameFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");

var plugin = new GameObject("BepInEx_Manager").AddComponent<FMCBase>();
Chainloader.PluginInfos["com.MineVik.MandoGaming"] = new PluginInfo { Instance = plugin };

ContentManager.SetContentPacks(new List<ContentPack>());
AchievementManager.CollectAchievementDefs();
var user = LocalUserManager.AddUser(new UserProfile());

Console.WriteLine();
Console.WriteLine("Commando's loadout:");
foreach (var slot in FMCBase.commandoBodyPrefab.GetComponentsInChildren<GenericSkill>())
{
    Console.WriteLine($"- {Language.GetString(slot.skillFamily.variants[0].skillDef.skillNameToken)} slot:");
    foreach (var variant in slot.skillFamily.variants)
    {
        bool locked = variant.unlockableDef && !user.userProfile.HasUnlockable(variant.unlockableDef);
        Console.WriteLine($"    {Language.GetString(variant.skillDef.skillNameToken)}{(locked ? " (locked)" : "")}: {Language.GetString(variant.skillDef.skillDescriptionToken)}");
    }
}
Console.WriteLine();
Console.WriteLine($"Config written to {FMCBase.FMConfig.ConfigFilePath}");
