using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using BepInEx;
using CalraTec;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalraTec.Tests
{
    /// <summary>Loads the plugin as the host does, and plays the game around the tests.</summary>
    public static class World
    {
        public const float Step = 0.01f;
        public static readonly Vector3 Origin = new Vector3(0, 1, 0);
        public static string Log;

        /// <summary>Writes the config, then loads the plugin and the game's content, as the host does.</summary>
        public static void Load(params string[] configLines)
        {
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "mandogaming-" + Guid.NewGuid().ToString("N"), "BepInEx", "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllLines(Path.Combine(Paths.ConfigPath, "MandoGaming.cfg"), configLines);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                new GameObject("BepInEx_Manager").AddComponent<FMCBase>();
                ContentManager.SetContentPacks(new List<ContentPack>());
                AchievementManager.CollectAchievementDefs();
            }
            finally { Console.SetOut(console); }
            Log = output.ToString();
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Step); i > 0; i--) Physics.Simulate(Step);
        }

        /// <summary>A master of the team, with the named skills chosen, ready to spawn its body.</summary>
        public static CharacterMaster Master(string bodyPath, TeamIndex team, params string[] skillNames)
        {
            var master = new GameObject("Master").AddComponent<CharacterMaster>();
            master.bodyPrefab = Resources.Load<GameObject>(bodyPath);
            master.teamIndex = team;
            foreach (var name in skillNames)
            {
                var family = master.bodyPrefab.GetComponentsInChildren<GenericSkill>().Select(s => s.skillFamily)
                    .First(f => f.variants.Any(v => v.skillDef.skillName == name));
                master.loadout.SetVariant(family, Array.FindIndex(family.variants, v => v.skillDef.skillName == name));
            }
            return master;
        }

        public static CharacterBody Commando(Vector3 position, params string[] skillNames) =>
            Master("prefabs/characterbodies/CommandoBody", TeamIndex.Player, skillNames).SpawnBody(position, Quaternion.identity);

        public static CharacterBody Enemy(Vector3 position, string bodyPath = "prefabs/characterbodies/BeetleBody") =>
            Master(bodyPath, TeamIndex.Monster).SpawnBody(position, Quaternion.identity);

        public static float Lost(CharacterBody body) => body.maxHealth - body.healthComponent.health;

        public static void Aim(CharacterBody body, Vector3 at) => body.inputBank.aimDirection = (at - body.transform.position).normalized;

        /// <summary>The bullets fired while playing, with the time each was fired.</summary>
        public static List<(float time, BulletAttack bullet)> Bullets(Action play)
        {
            var bullets = new List<(float, BulletAttack)>();
            On.RoR2.BulletAttack.hook_Fire watch = (orig, self) => { orig(self); bullets.Add((Time.fixedTime, self)); };
            On.RoR2.BulletAttack.Fire += watch;
            try { play(); }
            finally { On.RoR2.BulletAttack.Fire -= watch; }
            return bullets;
        }

        /// <summary>The hits taken while playing, as they were dealt.</summary>
        public static List<(HealthComponent victim, DamageInfo hit)> Hits(Action play)
        {
            var hits = new List<(HealthComponent, DamageInfo)>();
            On.RoR2.HealthComponent.hook_TakeDamage watch = (orig, self, damageInfo) => { hits.Add((self, damageInfo)); orig(self, damageInfo); };
            On.RoR2.HealthComponent.TakeDamage += watch;
            try { play(); }
            finally { On.RoR2.HealthComponent.TakeDamage -= watch; }
            return hits;
        }

        public static void Clear()
        {
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
                if (t && t.parent == null) UnityEngine.Object.Destroy(t.gameObject);
        }

        /// <summary>
        /// Runs a static method of this assembly in a fresh copy of the plugin and the game, as a
        /// new start of the host would, so that it can load the plugin with another config.
        /// </summary>
        public static void Isolated(Type type, string method)
        {
            var context = new Fresh(Path.GetDirectoryName(typeof(World).Assembly.Location));
            try
            {
                var assembly = context.LoadFromAssemblyName(typeof(World).Assembly.GetName());
                assembly.GetType(type.FullName).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
            }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            finally { context.Unload(); }
        }

        private class Fresh : AssemblyLoadContext
        {
            private readonly string folder;
            public Fresh(string folder) : base(true) { this.folder = folder; }

            protected override Assembly Load(AssemblyName name) =>
                name.Name == "CalraTec" || name.Name == "Stubs" || name.Name == "CalraTec.Tests"
                    ? LoadFromAssemblyPath(Path.Combine(folder, name.Name + ".dll")) : null;
        }
    }

    /// <summary>
    /// Every test runs on the one plugin load of the process, with settings that are off by
    /// default turned on, and clears the objects it spawned.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        static GameTest() => World.Load(
            "[Vanilla]",
            "Revert Double Tap AS = true",
            "Phase Round Damage = true",
            "Phase Round Chaining = false",
            "Tactical Slide Armor? = true",
            "Sticky Grenades = true",
            "Old Grenade Physics = true",
            "[Modded]",
            "Toggle Passive = true");

        public void Dispose() => World.Clear();
    }
}
