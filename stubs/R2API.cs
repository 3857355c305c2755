// Stand-in for the R2API modding library: language tokens, prefab clones, and lists that record
// the skills, buffs, effects and sound banks handed to it.
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public string[] SubmoduleNames;
        public R2APISubmoduleDependency(params string[] submoduleNames) { SubmoduleNames = submoduleNames; }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class LoadoutAPI
    {
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static bool AddSkillDef(SkillDef s) { SkillDefs.Add(s); return true; }
        public static bool AddSkillFamily(SkillFamily sf) { SkillFamilies.Add(sf); return true; }
    }

    public class CustomBuff
    {
        public BuffDef BuffDef;
        public CustomBuff(BuffDef buffDef) { BuffDef = buffDef; }
    }

    public static class BuffAPI
    {
        public static readonly List<BuffDef> BuffDefs = new List<BuffDef>();
        public static BuffIndex Add(CustomBuff buff)
        {
            BuffDefs.Add(buff.BuffDef);
            return buff.BuffDef.buffIndex = (BuffIndex)BuffDefs.Count;
        }
    }

    public static class EffectAPI
    {
        public static readonly List<GameObject> Effects = new List<GameObject>();

        /// <summary>Only an object with an EffectComponent is an effect.</summary>
        public static bool AddEffect(GameObject effect)
        {
            if (!effect.GetComponent<EffectComponent>()) return false;
            Effects.Add(effect);
            return true;
        }
    }

    public static class PrefabAPI
    {
        public static readonly List<GameObject> NetworkPrefabs = new List<GameObject>();

        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = g.Copy(nameToSet, false);
            if (registerNetwork) RegisterNetworkPrefab(clone);
            return clone;
        }

        public static void RegisterNetworkPrefab(GameObject g)
        {
            if (!NetworkPrefabs.Contains(g)) NetworkPrefabs.Add(g);
        }
    }

    public static class SoundAPI
    {
        public static class SoundBanks
        {
            public static readonly List<byte[]> Loaded = new List<byte[]>();
            /// <summary>
            /// The returned id is the list's count, which is 1 for the first bank. No bank reaches
            /// a sound engine here, whereas R2API loads the bank into the game's sound engine and
            /// returns that engine's bank id.
            /// </summary>
            public static uint Add(byte[] bank) { Loaded.Add(bank); return (uint)Loaded.Count; }
        }
    }
}

namespace R2API.Utils
{
    public static class Reflection
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void SetFieldValue<TValue>(this object instance, string fieldName, TValue value)
        {
            for (var t = instance.GetType(); t != null; t = t.BaseType)
            {
                var field = t.GetField(fieldName, All | BindingFlags.DeclaredOnly);
                if (field != null) { field.SetValue(instance, value); return; }
            }
            throw new MissingFieldException(instance.GetType().Name, fieldName);
        }

        public static void SetPropertyValue<TValue>(this object instance, string propName, TValue value)
        {
            for (var t = instance.GetType(); t != null; t = t.BaseType)
            {
                var property = t.GetProperty(propName, All | BindingFlags.DeclaredOnly);
                if (property != null) { property.SetValue(instance, value); return; }
            }
            throw new MissingMemberException(instance.GetType().Name, propName);
        }
    }
}
