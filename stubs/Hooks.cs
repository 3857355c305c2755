// Stand-in for MonoMod's generated hook namespaces (On.* and IL.*). Each On event keeps its
// subscribers; the hooked stand-in method runs through them, the last one added outermost, down
// to its own body as orig. Each IL event runs its manipulators on an ILContext, and the hooked
// method runs what they emitted before its own body.
using System;
using System.Collections.Generic;
using MonoMod.Cil;

namespace MonoMod
{
    public static class HookChain
    {
        /// <summary>Wraps the body in each subscriber in turn, so the last one added is outermost.</summary>
        public static T Build<T>(Delegate hooks, T body, Func<Delegate, T, T> wrap)
        {
            if (hooks != null) foreach (var hook in hooks.GetInvocationList()) body = wrap(hook, body);
            return body;
        }

        /// <summary>
        /// Each manipulator gets a new, empty ILContext, and what it emits runs on its own, before
        /// the hooked method's unchanged body. In MonoMod, an IL hook instead receives the method's
        /// existing instructions and rewrites the body itself.
        /// </summary>
        internal static void RunIL(ILContext.Manipulator manipulators, object self)
        {
            if (manipulators == null) return;
            foreach (ILContext.Manipulator m in manipulators.GetInvocationList())
            {
                var il = new ILContext();
                m(il);
                il.Run(self);
            }
        }
    }
}

namespace On.RoR2
{
    using Self = global::RoR2;
    using MonoMod;

    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(Self.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, Self.CharacterBody self);
        public static event hook_RecalculateStats RecalculateStats;
        internal static void Call(Self.CharacterBody self, orig_RecalculateStats body) => HookChain.Build(RecalculateStats, body, (h, o) => s => ((hook_RecalculateStats)h)(o, s))(self);

        public delegate void orig_OnSkillActivated(Self.CharacterBody self, Self.GenericSkill skill);
        public delegate void hook_OnSkillActivated(orig_OnSkillActivated orig, Self.CharacterBody self, Self.GenericSkill skill);
        public static event hook_OnSkillActivated OnSkillActivated;
        internal static void Call(Self.CharacterBody self, Self.GenericSkill skill, orig_OnSkillActivated body) => HookChain.Build(OnSkillActivated, body, (h, o) => (s, k) => ((hook_OnSkillActivated)h)(o, s, k))(self, skill);
    }

    public static class CharacterMaster
    {
        public delegate void orig_Awake(Self.CharacterMaster self);
        public delegate void hook_Awake(orig_Awake orig, Self.CharacterMaster self);
        public static event hook_Awake Awake;
        internal static void Call(Self.CharacterMaster self, orig_Awake body) => HookChain.Build(Awake, body, (h, o) => s => ((hook_Awake)h)(o, s))(self);
    }

    public static class CharacterModel
    {
        public delegate void orig_UpdateOverlays(Self.CharacterModel self);
        public delegate void hook_UpdateOverlays(orig_UpdateOverlays orig, Self.CharacterModel self);
        public static event hook_UpdateOverlays UpdateOverlays;
        internal static void Call(Self.CharacterModel self, orig_UpdateOverlays body) => HookChain.Build(UpdateOverlays, body, (h, o) => s => ((hook_UpdateOverlays)h)(o, s))(self);
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(Self.HealthComponent self, Self.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, Self.HealthComponent self, Self.DamageInfo damageInfo);
        public static event hook_TakeDamage TakeDamage;
        internal static void Call(Self.HealthComponent self, Self.DamageInfo damageInfo, orig_TakeDamage body) => HookChain.Build(TakeDamage, body, (h, o) => (s, d) => ((hook_TakeDamage)h)(o, s, d))(self, damageInfo);

        public delegate void orig_FixedUpdate(Self.HealthComponent self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, Self.HealthComponent self);
        public static event hook_FixedUpdate FixedUpdate;
        internal static void Call(Self.HealthComponent self, orig_FixedUpdate body) => HookChain.Build(FixedUpdate, body, (h, o) => s => ((hook_FixedUpdate)h)(o, s))(self);
    }

    public static class BulletAttack
    {
        public delegate void orig_Fire(Self.BulletAttack self);
        public delegate void hook_Fire(orig_Fire orig, Self.BulletAttack self);
        public static event hook_Fire Fire;
        internal static void Call(Self.BulletAttack self, orig_Fire body) => HookChain.Build(Fire, body, (h, o) => s => ((hook_Fire)h)(o, s))(self);
    }

    public static class ContentManager
    {
        public delegate void orig_SetContentPacks(List<Self.ContentPack> newContentPacks);
        public delegate void hook_SetContentPacks(orig_SetContentPacks orig, List<Self.ContentPack> newContentPacks);
        public static event hook_SetContentPacks SetContentPacks;
        internal static void Call(List<Self.ContentPack> packs, orig_SetContentPacks body) => HookChain.Build(SetContentPacks, body, (h, o) => p => ((hook_SetContentPacks)h)(o, p))(packs);
    }

    public static class AchievementManager
    {
        public delegate void orig_CollectAchievementDefs(Dictionary<string, Self.AchievementDef> map);
        public delegate void hook_CollectAchievementDefs(orig_CollectAchievementDefs orig, Dictionary<string, Self.AchievementDef> map);
        public static event hook_CollectAchievementDefs CollectAchievementDefs;
        internal static void Call(Dictionary<string, Self.AchievementDef> map, orig_CollectAchievementDefs body) => HookChain.Build(CollectAchievementDefs, body, (h, o) => m => ((hook_CollectAchievementDefs)h)(o, m))(map);
    }
}

namespace On.RoR2.Chat
{
    using Self = global::RoR2;
    using MonoMod;

    public static class UserChatMessage
    {
        public delegate string orig_ConstructChatString(Self.Chat.UserChatMessage self);
        public delegate string hook_ConstructChatString(orig_ConstructChatString orig, Self.Chat.UserChatMessage self);
        public static event hook_ConstructChatString ConstructChatString;
        internal static string Call(Self.Chat.UserChatMessage self, orig_ConstructChatString body) => HookChain.Build(ConstructChatString, body, (h, o) => s => ((hook_ConstructChatString)h)(o, s))(self);
    }
}

namespace On.EntityStates.Commando.CommandoWeapon
{
    using Self = global::EntityStates.Commando.CommandoWeapon;
    using MonoMod;

    public static class FirePistol2
    {
        public delegate void orig_OnEnter(Self.FirePistol2 self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Self.FirePistol2 self);
        public static event hook_OnEnter OnEnter;
        internal static void Call(Self.FirePistol2 self, orig_OnEnter body) => HookChain.Build(OnEnter, body, (h, o) => s => ((hook_OnEnter)h)(o, s))(self);
    }

    public static class FireShotgunBlast
    {
        public delegate void orig_OnEnter(Self.FireShotgunBlast self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Self.FireShotgunBlast self);
        public static event hook_OnEnter OnEnter;
        internal static void Call(Self.FireShotgunBlast self, orig_OnEnter body) => HookChain.Build(OnEnter, body, (h, o) => s => ((hook_OnEnter)h)(o, s))(self);
    }

    public static class FireBarrage
    {
        public delegate void orig_OnEnter(Self.FireBarrage self);
        public delegate void hook_OnEnter(orig_OnEnter orig, Self.FireBarrage self);
        public static event hook_OnEnter OnEnter;
        internal static void CallOnEnter(Self.FireBarrage self, orig_OnEnter body) => HookChain.Build(OnEnter, body, (h, o) => s => ((hook_OnEnter)h)(o, s))(self);

        public delegate void orig_OnExit(Self.FireBarrage self);
        public delegate void hook_OnExit(orig_OnExit orig, Self.FireBarrage self);
        public static event hook_OnExit OnExit;
        internal static void CallOnExit(Self.FireBarrage self, orig_OnExit body) => HookChain.Build(OnExit, body, (h, o) => s => ((hook_OnExit)h)(o, s))(self);
    }
}

namespace IL.EntityStates.Commando
{
    using MonoMod;

    public static class SlideState
    {
        public static event ILContext.Manipulator OnEnter;
        internal static void Call(global::EntityStates.Commando.SlideState self) => HookChain.RunIL(OnEnter, self);
    }
}
