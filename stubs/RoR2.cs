// Stand-in for the game's own code (RoR2): bodies, health, stats and buffs, skills, bullets and
// blasts, masters and loadouts, catalogs, content, runs, users and their profiles, and the game's
// content that the plugin loads (the Commando and an enemy body, projectiles, effects, icons).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.Commando;
using EntityStates.Commando.CommandoWeapon;
using RoR2.Achievements;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum SurvivorIndex { None = -1, Commando }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum DamageColorIndex { Default }

    [Flags]
    public enum DamageType { Generic = 0, Stun1s = 1 << 0, CrippleOnHit = 1 << 1, BonusToLowHealth = 1 << 2 }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor;
        public bool canStack, isDebuff;
        public EliteDef eliteDef;
        public Sprite iconSprite;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class ItemDef : ScriptableObject { }
    public class EliteDef : ScriptableObject { }
    public class ArtifactDef : ScriptableObject { }
    public class EffectDef { }
    public class EntityStateConfiguration : ScriptableObject { }
    public class EquipmentDef : ScriptableObject { }
    public class GameEndingDef : ScriptableObject { }
    public class MusicTrackDef : ScriptableObject { }
    public class NetworkSoundEventDef : ScriptableObject { }
    public class SurfaceDef : ScriptableObject { }

    public class SceneDef : ScriptableObject
    {
        public string baseSceneName;
        public int stageOrder;
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public SurvivorIndex survivorIndex;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
        public Func<string> getHowToUnlockString, getUnlockedString;
    }

    public class AchievementDef
    {
        public string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier, nameToken, descriptionToken;
        public Sprite achievedIcon;
        public Type type;
    }

    public class ContentPack
    {
        public ArtifactDef[] artifactDefs;
        public GameObject[] bodyPrefabs, masterPrefabs, networkedObjectPrefabs, projectilePrefabs;
        public BuffDef[] buffDefs;
        public EffectDef[] effectDefs;
        public EliteDef[] eliteDefs;
        public EntityStateConfiguration[] entityStateConfigurations;
        public Type[] entityStateTypes;
        public EquipmentDef[] equipmentDefs;
        public GameEndingDef[] gameEndingDefs;
        public Run[] gameModePrefabs;
        public ItemDef[] itemDefs;
        public MusicTrackDef[] musicTrackDefs;
        public NetworkSoundEventDef[] networkSoundEventDefs;
        public SceneDef[] sceneDefs;
        public SkillDef[] skillDefs;
        public SkillFamily[] skillFamilies;
        public SurfaceDef[] surfaceDefs;
        public SurvivorDef[] survivorDefs;
        public UnlockableDef[] unlockableDefs;
    }

    public static class ContentManager
    {
        public static GameObject[] projectilePrefabs = new GameObject[0];
        public static UnlockableDef[] unlockableDefs = new UnlockableDef[0];

        /// <summary>The game takes the content of every pack in the list.</summary>
        public static void SetContentPacks(List<ContentPack> newContentPacks) => On.RoR2.ContentManager.Call(newContentPacks, packs =>
        {
            // Only projectile prefabs and unlockable defs are kept, and each call replaces the
            // previous arrays. The game also builds its item, buff, body, skill and other catalogs
            // from the packs.
            projectilePrefabs = packs.SelectMany(p => p.projectilePrefabs ?? new GameObject[0]).ToArray();
            unlockableDefs = packs.SelectMany(p => p.unlockableDefs ?? new UnlockableDef[0]).ToArray();
        });
    }

    public static class UnlockableCatalog
    {
        public static UnlockableDef GetUnlockableDef(string name) => ContentManager.unlockableDefs.FirstOrDefault(u => u.cachedName == name);
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public string name;
            public bool isFolder;
            public Node parent;
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; this.isFolder = isFolder; this.parent = parent; }
        }
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            ["COMMANDO_PRIMARY_NAME"] = "Double Tap",
            ["COMMANDO_PRIMARY_DESCRIPTION"] = "Shoot for 100% damage.",
            ["COMMANDO_SECONDARY_NAME"] = "Phase Round",
            ["COMMANDO_SECONDARY_ALT1_NAME"] = "Phase Blast",
            ["COMMANDO_UTILITY_NAME"] = "Tactical Dive",
            ["COMMANDO_UTILITY_ALT_NAME"] = "Tactical Slide",
            ["COMMANDO_SPECIAL_NAME"] = "Suppressive Fire",
            ["COMMANDO_SPECIAL_ALT1_NAME"] = "Frag Grenade",
        };

        /// <summary>An unknown token comes back as itself.</summary>
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out var s) ? s : token;
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    public static class Util
    {
        /// <summary>
        /// Plays nothing and always returns 0, whereas the game posts the sound event to its sound
        /// engine and returns a playing id.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => 0;
        public static uint PlaySound(string soundString, GameObject gameObject, string RTPCstring, float RTPCvalue) => 0;
        /// <summary>
        /// effectOriginMaster is ignored, so luck never changes the roll, unlike the game, which
        /// rerolls by the master's luck. Example: a chance of 25 passes when Random.value is below
        /// 0.25.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null) => UnityEngine.Random.value * 100f < percentChance;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => Quaternion.LookRotation(forward);
    }

    public class EffectData
    {
        public Color color;
    }

    public static class EffectManager
    {
        /// <summary>
        /// Spawns nothing, whereas the game creates the effect at the named muzzle.
        /// </summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) { }
    }

    public class EffectComponent : MonoBehaviour { }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    public class Tracer : MonoBehaviour
    {
        public float length = 20f, beamDensity = 1f;
    }

    public struct LayerIndex
    {
        public int mask;
        public static LayerIndex world = new LayerIndex { mask = 1 << 11 };
        public static LayerIndex defaultLayer = new LayerIndex { mask = 1 };
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;
    }

    public class HurtBox : MonoBehaviour
    {
        /// <summary>How far from a body's position it can be hit.</summary>
        public const float size = 0.5f;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit;
        public DamageType damageType;
        public Vector3 force, position;
        public DamageColorIndex damageColorIndex;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public BodyIndex victimBodyIndex => victimBody ? victimBody.bodyIndex : BodyIndex.None;
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        internal static void OnCharacterDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body.maxHealth;
        public float combinedHealthFraction => health / fullHealth;
        public bool alive => health > 0f;

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Call(this, damageInfo, (self, di) =>
        {
            if (!self.alive || self.body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            // Damage is taken as given and doubled on a crit; unlike the game, armor, shields,
            // force and damageType change nothing. Example: 12 damage with crit set removes 24
            // health.
            self.health -= di.crit ? di.damage * 2f : di.damage;
            if (self.alive) return;
            self.health = 0f;
            var attackerBody = di.attacker ? di.attacker.GetComponent<CharacterBody>() : null;
            GlobalEventManager.OnCharacterDeath(new DamageReport { damageInfo = di, victim = self, victimBody = self.body, attackerBody = attackerBody });
        });

        private void FixedUpdate() => On.RoR2.HealthComponent.Call(this, self =>
        {
            if (self.alive) self.health = Math.Min(self.health + self.body.regen * Time.fixedDeltaTime, self.fullHealth);
        });
    }

    public class CharacterBody : MonoBehaviour
    {
        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instancesList;

        public string baseNameToken;
        public BodyIndex bodyIndex = BodyIndex.None;
        public float level = 1f;
        public float baseMaxHealth = 100f, baseRegen, baseMoveSpeed = 7f, baseDamage = 12f, baseAttackSpeed = 1f, baseCrit, baseArmor, baseJumpPower = 15f;
        public float levelMaxHealth, levelRegen, levelMoveSpeed, levelDamage, levelAttackSpeed, levelCrit, levelArmor;
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float moveSpeed { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }
        public float jumpPower { get; private set; }
        public CharacterMaster master;
        public GameObject crosshairPrefab;

        private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        private readonly Dictionary<BuffDef, float> buffTimers = new Dictionary<BuffDef, float>();
        private bool statsDirty;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public HurtBox mainHurtBox => GetComponent<HurtBox>();

        private void Awake()
        {
            bodyIndex = BodyCatalog.FindBodyIndex(gameObject);
            instancesList.Add(this);
            RecalculateStats();
            healthComponent.health = maxHealth;
        }

        private void OnDestroy() => instancesList.Remove(this);

        private void FixedUpdate()
        {
            foreach (var buff in buffTimers.Keys.ToList())
                if ((buffTimers[buff] -= Time.fixedDeltaTime) <= 0f)
                {
                    buffTimers.Remove(buff);
                    RemoveBuff(buff);
                }
            if (statsDirty) RecalculateStats();
        }

        public void RecalculateStats() => On.RoR2.CharacterBody.Call(this, self =>
        {
            // Stats come from base values and level only; buffs and items don't change them here,
            // as they do in the game. Example: a level 3 Commando gets 110 + 33 × 2 = 176 max
            // health.
            float l = self.level - 1f;
            self.statsDirty = false;
            self.maxHealth = self.baseMaxHealth + self.levelMaxHealth * l;
            self.regen = self.baseRegen + self.levelRegen * l;
            self.moveSpeed = self.baseMoveSpeed + self.levelMoveSpeed * l;
            self.damage = self.baseDamage + self.levelDamage * l;
            self.attackSpeed = self.baseAttackSpeed + self.levelAttackSpeed * l;
            self.crit = self.baseCrit + self.levelCrit * l;
            self.armor = self.baseArmor + self.levelArmor * l;
            self.jumpPower = self.baseJumpPower;
        });

        public void OnSkillActivated(GenericSkill skill) => On.RoR2.CharacterBody.Call(this, skill, (self, s) => { });

        public int GetBuffCount(BuffDef buffDef) => buffDef != null && buffs.TryGetValue(buffDef, out var n) ? n : 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void AddBuff(BuffDef buffDef)
        {
            buffs[buffDef] = buffDef.canStack ? GetBuffCount(buffDef) + 1 : 1;
            statsDirty = true;
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (!HasBuff(buffDef)) return;
            buffs[buffDef]--;
            statsDirty = true;
        }

        public void AddTimedBuff(BuffDef buffDef, float duration) => AddTimedBuff(buffDef, duration, int.MaxValue);

        /// <summary>A buff that is already timed has its time extended instead of a second stack.</summary>
        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks)
        {
            // In the game, each call on a stackable buff adds a stack with its own timer. Here one
            // timer covers the whole buff, and when it runs out FixedUpdate removes a single
            // stack.
            if (!buffTimers.ContainsKey(buffDef) && GetBuffCount(buffDef) < maxStacks) AddBuff(buffDef);
            buffTimers[buffDef] = Math.Max(duration, buffTimers.TryGetValue(buffDef, out var left) ? left : 0f);
        }

        /// <summary>
        /// Does nothing, whereas the game keeps the body in its aiming pose for this duration.
        /// </summary>
        public void SetAimTimer(float duration) { }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity, rootMotion;
        public bool isGrounded = true;

        private void FixedUpdate()
        {
            // Moves only by velocity and root motion, with no gravity, collision or ground check,
            // so isGrounded stays whatever it was set to.
            transform.position += rootMotion + velocity * Time.fixedDeltaTime;
            rootMotion = Vector3.zero;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState { public bool down; }
        public ButtonState skill1, skill2, skill3, skill4;
        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 aimOrigin => transform.position;
    }

    public class CharacterModel : MonoBehaviour
    {
        public CharacterBody body;
        private void FixedUpdate() => UpdateOverlays();
        /// <summary>
        /// The base body is empty, so only hook subscribers act here, whereas the game applies the
        /// model's overlay materials.
        /// </summary>
        public void UpdateOverlays() => On.RoR2.CharacterModel.Call(this, self => { });
    }

    public class TemporaryOverlay : MonoBehaviour
    {
        public float duration;
        public AnimationCurve alphaCurve;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public Material originalMaterial;
        public CharacterModel characterModel;
        public void AddToCharacerModel(CharacterModel characterModel) => this.characterModel = characterModel;
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
    }

    public class GenericSkill : MonoBehaviour
    {
        private SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef { get; private set; }
        public int stock;
        public float rechargeStopwatch;
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        private EntityStateMachine lastMachine;
        private EntityState lastState;

        private void Awake() { if (_skillFamily) SetVariant(0); }

        public void SetVariant(int index)
        {
            skillDef = _skillFamily.variants[index].skillDef;
            stock = skillDef.baseMaxStock;
            rechargeStopwatch = 0f;
        }

        /// <summary>Spends stock and sets the skill's state on its machine, unless that machine's state can't be interrupted.</summary>
        public bool ExecuteIfReady()
        {
            var machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            if (stock < skillDef.requiredStock || machine.state.GetMinimumInterruptPriority() > skillDef.interruptPriority) return false;
            stock -= skillDef.stockToConsume;
            if (skillDef.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            characterBody.OnSkillActivated(this);
            var state = skillDef.activationState.Instantiate();
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            machine.SetState(state);
            lastMachine = machine;
            lastState = state;
            return true;
        }

        private void FixedUpdate()
        {
            if (!skillDef || stock >= maxStock) return;
            if (skillDef.beginSkillCooldownOnSkillEnd && lastMachine && lastMachine.state == lastState) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch -= skillDef.baseRechargeInterval;
            stock = Math.Min(stock + skillDef.rechargeStock, maxStock);
        }
    }

    public struct CommonComponentCache
    {
        public CharacterBody characterBody;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType mainStateType;
        public EntityState state;
        public CommonComponentCache commonComponents;
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponentsInChildren<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        private void Awake()
        {
            commonComponents.characterBody = GetComponent<CharacterBody>();
            SetState(mainStateType.Instantiate());
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state.FixedUpdate();
        }

        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => nextState = mainStateType.Instantiate();

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();
        public event Action onInventoryChanged;

        public int GetItemCount(ItemDef itemDef) => items.TryGetValue(itemDef, out var n) ? n : 0;

        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            items[itemDef] = GetItemCount(itemDef) + count;
            onInventoryChanged?.Invoke();
        }
    }

    /// <summary>The variant chosen for each skill family; the first where none is chosen.</summary>
    public class Loadout
    {
        private readonly Dictionary<SkillFamily, int> variants = new Dictionary<SkillFamily, int>();

        public void SetVariant(SkillFamily family, int variant) => variants[family] = variant;
        public int GetVariant(SkillFamily family) => family && variants.TryGetValue(family, out var v) ? v : 0;

        /// <summary>Keeps a chosen variant only where it needs no unlockable or the profile has it.</summary>
        public void EnforceUnlockables(UserProfile profile)
        {
            foreach (var family in variants.Keys.ToList())
            {
                var unlockable = family.variants[variants[family]].unlockableDef;
                if (unlockable && !profile.HasUnlockable(unlockable)) variants[family] = 0;
            }
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Player;
        public Loadout loadout = new Loadout();
        public Inventory inventory;
        private CharacterBody body;
        public event Action<CharacterBody> onBodyStart;

        private void Awake() => On.RoR2.CharacterMaster.Call(this, self => self.inventory = self.gameObject.AddComponent<Inventory>());

        public CharacterBody GetBody() => body;

        /// <summary>Spawns the body with this master's team and loadout, then starts it.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.teamComponent.teamIndex = teamIndex;
            foreach (var skill in body.GetComponentsInChildren<GenericSkill>()) skill.SetVariant(loadout.GetVariant(skill.skillFamily));
            onBodyStart?.Invoke(body);
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            var player = GetComponent<PlayerCharacterMasterController>();
            if (player) player.networkUser.localUser.SetBody(body);
            return body;
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
    }

    public class NetworkUser : MonoBehaviour
    {
        public LocalUser localUser;
        public CharacterBody GetCurrentBody() => localUser.cachedMasterController ? localUser.cachedMasterController.master.GetBody() : null;
    }

    public class UserProfile
    {
        public readonly List<string> achievements = new List<string>();
        public readonly List<UnlockableDef> unlockables = new List<UnlockableDef>();
        public bool HasAchievement(string achievementName) => achievements.Contains(achievementName);
        public bool HasUnlockable(UnlockableDef unlockableDef) => unlockables.Contains(unlockableDef);
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
        public PlayerCharacterMasterController cachedMasterController;
        public CharacterBody cachedBody;
        public event Action onMasterChanged;
        internal event Action onBodyChanged;

        public void SetMaster(CharacterMaster master)
        {
            cachedMasterController = master.GetComponent<PlayerCharacterMasterController>() ?? master.gameObject.AddComponent<PlayerCharacterMasterController>();
            cachedMasterController.networkUser = currentNetworkUser;
            onMasterChanged?.Invoke();
        }

        internal void SetBody(CharacterBody body)
        {
            cachedBody = body;
            onBodyChanged?.Invoke();
        }
    }

    public static class LocalUserManager
    {
        private static readonly List<LocalUser> localUsers = new List<LocalUser>();
        public static IReadOnlyList<LocalUser> readOnlyLocalUsersList => localUsers;

        /// <summary>Signs the user in and installs each collected achievement that the profile doesn't hold yet.</summary>
        public static LocalUser AddUser(UserProfile profile)
        {
            var user = new LocalUser { userProfile = profile };
            user.currentNetworkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            user.currentNetworkUser.localUser = user;
            localUsers.Add(user);
            foreach (var def in AchievementManager.achievementDefs)
            {
                var achievement = (BaseAchievement)Activator.CreateInstance(def.type);
                achievement.localUser = user;
                achievement.userProfile = profile;
                achievement.achievementDef = def;
                if (!profile.HasAchievement(def.identifier)) achievement.OnInstall();
            }
            return user;
        }
    }

    public static class AchievementManager
    {
        public static List<AchievementDef> achievementDefs = new List<AchievementDef>();

        /// <summary>The game's start: every achievement definition is collected, the plugins' through the hook.</summary>
        public static void CollectAchievementDefs()
        {
            var map = new Dictionary<string, AchievementDef>();
            // The map starts empty and the base body adds nothing, so only hook subscribers supply
            // definitions; the game also gathers its own achievements into the map.
            On.RoR2.AchievementManager.Call(map, m => { });
            achievementDefs = map.Values.ToList();
        }
    }

    public static class BodyCatalog
    {
        /// <summary>
        /// Only these two body names are known. Any other name gives IndexOf's -1, which is
        /// BodyIndex.None, whereas the game's catalog holds every body.
        /// </summary>
        private static readonly List<string> bodyNames = new List<string> { "CommandoBody", "BeetleBody" };

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodyNames.IndexOf(bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => bodyObject ? FindBodyIndex(bodyObject.name.Replace("(Clone)", "")) : BodyIndex.None;
        public static BodyIndex FindBodyIndex(Component component) => component ? FindBodyIndex(component.gameObject) : BodyIndex.None;
    }

    public static class SurvivorCatalog
    {
        public static BodyIndex GetBodyIndexFromSurvivorIndex(SurvivorIndex survivorIndex) =>
            survivorIndex == SurvivorIndex.Commando ? BodyCatalog.FindBodyIndex(RoR2Content.Survivors.Commando.bodyPrefab) : BodyIndex.None;
    }

    public static class SceneCatalog
    {
        /// <summary>
        /// Five fixed scenes stand in for the game's full scene list.
        /// </summary>
        private static readonly SceneDef[] sceneDefs =
        {
            new SceneDef { baseSceneName = "golemplains", stageOrder = 1 },
            new SceneDef { baseSceneName = "goolake", stageOrder = 2 },
            new SceneDef { baseSceneName = "frozenwall", stageOrder = 3 },
            new SceneDef { baseSceneName = "dampcavesimple", stageOrder = 4 },
            new SceneDef { baseSceneName = "arena", stageOrder = 0 },
        };

        public static SceneDef mostRecentSceneDef;
        public static SceneDef GetSceneDefForCurrentScene() => mostRecentSceneDef;
        public static SceneDef GetSceneDefFromSceneName(string sceneName) => sceneDefs.FirstOrDefault(s => s.baseSceneName == sceneName);
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static readonly ItemDef Behemoth = new ItemDef { name = "Behemoth" }, Missile = new ItemDef { name = "Missile" },
                StickyBomb = new ItemDef { name = "StickyBomb" }, FireRing = new ItemDef { name = "FireRing" },
                ExplodeOnDeath = new ItemDef { name = "ExplodeOnDeath" }, IgniteOnKill = new ItemDef { name = "IgniteOnKill" },
                Firework = new ItemDef { name = "Firework" };
        }

        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = new BuffDef { name = "HiddenInvincibility" };
        }

        public static class Survivors
        {
            public static readonly SurvivorDef Commando = new SurvivorDef
            {
                survivorIndex = SurvivorIndex.Commando,
                bodyPrefab = Resources.Load<GameObject>("prefabs/characterbodies/CommandoBody"),
            };
        }
    }

    /// <summary>A run: its start and end reach the global events, and its start enforces the local users' unlockables.</summary>
    public class Run : MonoBehaviour
    {
        public static Run instance;
        public static event Action<Run> onRunStartGlobal, onRunDestroyGlobal;
        public int stageClearCount;
        public float difficultyCoefficient = 1f;
        public float runStopwatch;

        public float GetRunStopwatch() => runStopwatch;

        private void Awake()
        {
            instance = this;
            foreach (var user in LocalUserManager.readOnlyLocalUsersList)
                if (user.cachedMasterController) user.cachedMasterController.master.loadout.EnforceUnlockables(user.userProfile);
            onRunStartGlobal?.Invoke(this);
        }

        private void OnDestroy()
        {
            onRunDestroyGlobal?.Invoke(this);
            if (instance == this) instance = null;
        }
    }

    public class TeleporterInteraction : MonoBehaviour
    {
        public static event Action<TeleporterInteraction> onTeleporterChargedGlobal;
        public void FinishCharging() => onTeleporterChargedGlobal?.Invoke(this);
    }

    public static class ArenaMissionController
    {
        public static event Action onBeatArena;
        public static void BeatArena() => onBeatArena?.Invoke();
    }

    public static class Chat
    {
        public class UserChatMessage
        {
            public GameObject sender;
            public string text;
            /// <summary>
            /// Returns the bare text, whereas the game's message adds the sender's name and
            /// formatting.
            /// </summary>
            public string ConstructChatString() => On.RoR2.Chat.UserChatMessage.Call(this, self => self.text);
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, damage, force, radius, maxDistance = 200f, procCoefficient = 1f;
        public uint bulletCount = 1;
        public string muzzleName;
        public bool isCrit, smartCollision;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public DamageType damageType;

        /// <summary>Each bullet hits every enemy body within radius of the ray, up to maxDistance.</summary>
        public void Fire() => On.RoR2.BulletAttack.Call(this, self =>
        {
            var team = self.owner.GetComponent<TeamComponent>();
            var direction = self.aimVector.normalized;
            // Every bullet flies straight along aimVector. minSpread, maxSpread, falloffModel,
            // smartCollision and the tracer and hit effects are unused. So all bulletCount bullets
            // hit the same bodies for full damage each, unlike the game.
            for (int i = 0; i < self.bulletCount; i++)
                foreach (var body in CharacterBody.readOnlyInstancesList.ToArray())
                {
                    var offset = body.transform.position - self.origin;
                    float along = Vector3.Dot(offset, direction);
                    if (!body.healthComponent.alive || (team && body.teamComponent.teamIndex == team.teamIndex)) continue;
                    if (along < 0f || along > self.maxDistance || (offset - direction * along).magnitude > self.radius + HurtBox.size) continue;
                    body.healthComponent.TakeDamage(new DamageInfo
                    {
                        attacker = self.owner, inflictor = self.weapon, damage = self.damage, crit = self.isCrit, damageType = self.damageType,
                        force = direction * self.force, position = body.transform.position, procCoefficient = self.procCoefficient,
                    });
                }
        });
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit;
        public DamageType damageType;
        public FalloffModel falloffModel;

        /// <summary>Hits every body of another team within radius.</summary>
        public Result Fire()
        {
            var result = new Result();
            foreach (var body in CharacterBody.readOnlyInstancesList.ToArray())
            {
                if (body.teamComponent.teamIndex == teamIndex || !body.healthComponent.alive) continue;
                // falloffModel is never read, so each hit deals full baseDamage at any distance
                // within reach, whereas the game's falloff models lower damage away from the
                // center.
                if (Vector3.Distance(body.transform.position, position) > radius + HurtBox.size) continue;
                result.hitCount++;
                body.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, damageType = damageType,
                    force = (body.transform.position - position).normalized * baseForce, position = body.transform.position, procCoefficient = procCoefficient,
                });
            }
            return result;
        }
    }

    /// <summary>The game's content that the plugin loads, built on first load.</summary>
    public static class GameContent
    {
        internal static UnityEngine.Object Build(string path)
        {
            switch (path)
            {
                case "prefabs/characterbodies/commandobody": return Commando();
                case "prefabs/characterbodies/beetlebody": return Body("BeetleBody", "BEETLE_BODY_NAME", 500f, 0f);
                case "prefabs/projectiles/fmjramping": return Projectile("FMJRamping", typeof(ProjectileOverlapAttack), typeof(ProjectileSimple));
                case "prefabs/projectiles/fmj": return Projectile("FMJ", typeof(ProjectileOverlapAttack), typeof(ProjectileSimple));
                case "prefabs/projectiles/commandogrenadeprojectile": return Projectile("CommandoGrenadeProjectile", typeof(ProjectileImpactExplosion), typeof(ProjectileSimple));
                case "prefabs/projectiles/paladinrocket": return Projectile("PaladinRocket", typeof(ProjectileImpactExplosion), typeof(ProjectileSimple));
                case "prefabs/projectiles/lunarneedleprojectile": return Projectile("LunarNeedleProjectile", typeof(ProjectileSimple), typeof(ProjectileDirectionalTargetFinder));
                case "prefabs/projectileghosts/fmjrampingghost": return new GameObject("FMJRampingGhost");
                case "prefabs/projectileghosts/fmjghost": return new GameObject("FMJGhost");
                case "prefabs/projectileghosts/roboballprojectileghost": return new GameObject("RoboBallProjectileGhost");
                case "prefabs/projectileghosts/electricwormseekerghost": return new GameObject("ElectricWormSeekerGhost");
                case "prefabs/projectileghosts/micromissileghost": return new GameObject("MicroMissileGhost");
                case "prefabs/effects/impacteffects/vagrantcannonexplosion": return Effect("VagrantCannonExplosion");
                case "prefabs/effects/impacteffects/lightningflash": return Effect("LightningFlash");
                case "prefabs/effects/tracers/tracerbanditshotgun": return Tracer("TracerBanditShotgun");
                case "prefabs/effects/tracers/tracercommandoboost": return Tracer("TracerCommandoBoost");
                case "prefabs/effects/tracers/tracerhuntresssnipe": return Tracer("TracerHuntressSnipe");
                case "textures/bufficons/texbuffpulverizeicon":
                case "textures/bufficons/texbuffgenericshield":
                case "textures/bufficons/texmovespeedbufficon": return new Sprite { name = path.Substring(path.LastIndexOf('/') + 1) };
                case "materials/matfullcrit": return new Material { name = "matFullCrit" };
                default: return null;
            }
        }

        private static GameObject Projectile(string name, params Type[] parts)
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ProjectileController>();
            go.AddComponent<ProjectileDamage>();
            foreach (var part in parts) go.AddComponent(part);
            return go;
        }

        private static GameObject Effect(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<EffectComponent>();
            return go;
        }

        private static GameObject Tracer(string name)
        {
            var go = Effect(name);
            go.AddComponent<Tracer>();
            var head = new GameObject("TracerHead");
            head.AddComponent<LineRenderer>();
            head.transform.SetParent(go.transform);
            return go;
        }

        private static GameObject Body(string name, string token, float health, float regen)
        {
            var go = new GameObject(name);
            var body = go.AddComponent<CharacterBody>();
            body.baseNameToken = token;
            body.baseMaxHealth = health;
            body.baseRegen = regen;
            go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>();
            go.AddComponent<HurtBox>();
            go.AddComponent<CharacterMotor>();
            go.AddComponent<CharacterDirection>();
            go.AddComponent<InputBankTest>();
            Machine(go, "Body", typeof(GenericCharacterMain));
            return go;
        }

        private static void Machine(GameObject go, string name, Type mainState)
        {
            var machine = go.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.mainStateType = new SerializableEntityStateType(mainState);
        }

        private static SkillDef Def(string token, Type state, string machine, float recharge, int stock = 1, params string[] keywords)
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.skillName = def.skillNameToken = token + "_NAME";
            def.skillDescriptionToken = token + "_DESCRIPTION";
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = machine;
            def.baseRechargeInterval = recharge;
            def.baseMaxStock = stock;
            def.keywordTokens = keywords;
            return def;
        }

        private static GenericSkill Skill(GameObject go, params SkillDef[] defs)
        {
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = defs.Select(d => new SkillFamily.Variant { skillDef = d, viewableNode = new ViewablesCatalog.Node(d.skillNameToken, false) }).ToArray();
            var skill = go.AddComponent<GenericSkill>();
            R2API.Utils.Reflection.SetFieldValue(skill, "_skillFamily", family);
            return skill;
        }

        private static GameObject Commando()
        {
            var go = Body("CommandoBody", "COMMANDO_BODY_NAME", 110f, 1f);
            var body = go.GetComponent<CharacterBody>();
            body.levelMaxHealth = 33f;
            body.levelRegen = 0.2f;
            body.levelDamage = 2.4f;
            Machine(go, "Weapon", typeof(Idle));
            var locator = go.AddComponent<SkillLocator>();
            var primary = Def("COMMANDO_PRIMARY", typeof(FirePistol2), "Weapon", 0f);
            primary.stockToConsume = 0;
            locator.primary = Skill(go, primary);
            locator.secondary = Skill(go, Def("COMMANDO_SECONDARY", typeof(FireFMJ), "Weapon", 3f), Def("COMMANDO_SECONDARY_ALT1", typeof(FireShotgunBlast), "Weapon", 3f));
            locator.utility = Skill(go, Def("COMMANDO_UTILITY", typeof(DodgeState), "Body", 4f), Def("COMMANDO_UTILITY_ALT", typeof(SlideState), "Body", 4f));
            locator.special = Skill(go, Def("COMMANDO_SPECIAL", typeof(FireBarrage), "Weapon", 9f, 1, "KEYWORD_STUNNING"), Def("COMMANDO_SPECIAL_ALT1", typeof(ThrowGrenade), "Weapon", 5f, 2));
            var model = new GameObject("mdlCommandoDualies");
            model.transform.SetParent(go.transform);
            model.AddComponent<CharacterModel>().body = body;
            return go;
        }
    }
}
