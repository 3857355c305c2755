/*
 * Hooks the game's content-pack registration to add one pack of its own. Every content array is
 * left empty except projectile prefabs and unlockable definitions, which come from lists held
 * elsewhere. The pack is kept in a static field, appended to the incoming list, and only then is
 * the original method called.
 */
using R2API;
using R2API.Utils;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace CalraTec.Achievements
{
    class ContentPacks
    {

        /// <summary>
        /// Holds the pack built by the last AddContent call; stays null until that hook has run.
        /// </summary>
        internal static ContentPack contentPack;

        internal static void AddContent(On.RoR2.ContentManager.orig_SetContentPacks orig, List<ContentPack> newContentPacks)
        {
            ContentPack contentPack = new ContentPack();
            contentPack.artifactDefs = new ArtifactDef[0];
            contentPack.bodyPrefabs = new GameObject[0];
            contentPack.buffDefs = new BuffDef[0];
            contentPack.effectDefs = new EffectDef[0];
            contentPack.eliteDefs = new EliteDef[0];
            contentPack.entityStateConfigurations = new EntityStateConfiguration[0];
            contentPack.entityStateTypes = new Type[0];
            contentPack.equipmentDefs = new EquipmentDef[0];
            contentPack.gameEndingDefs = new GameEndingDef[0];
            contentPack.gameModePrefabs = new Run[0];
            contentPack.itemDefs = new ItemDef[0];
            contentPack.masterPrefabs = new GameObject[0];
            contentPack.musicTrackDefs = new MusicTrackDef[0];
            contentPack.networkedObjectPrefabs = new GameObject[0];
            contentPack.networkSoundEventDefs = new NetworkSoundEventDef[0];
            // ToArray copies the list as it is now, so projectiles added after this hook runs are
            // not in the pack.
            contentPack.projectilePrefabs = FMCBase.projectilePrefabList.ToArray();
            contentPack.sceneDefs = new SceneDef[0];
            contentPack.skillDefs = new RoR2.Skills.SkillDef[0];
            contentPack.skillFamilies = new RoR2.Skills.SkillFamily[0];
            contentPack.surfaceDefs = new SurfaceDef[0];
            contentPack.survivorDefs = new SurvivorDef[0];
            contentPack.unlockableDefs = UnlockableSetup.unlockableDefs.ToArray();
            ContentPacks.contentPack = contentPack;

            // Appending before orig.Invoke means the original method receives a list that already
            // includes this pack.
            newContentPacks.Add(contentPack);
            orig.Invoke(newContentPacks);
        }
    }
}
