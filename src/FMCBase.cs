/*
 * Adds skills, buffs, unlockables and an optional passive slot to the Commando survivor, and hooks
 * game code so that those buffs take effect. Awake runs the setup in a fixed order: it loads the
 * embedded sound bank and icon bundle, binds config, creates buffs, prepares prefabs, registers
 * unlockables, edits the skill families and then installs hooks. BaseConfigSetup runs first
 * because it creates FMConfig and binds TogglePassive and ToggleAchievements, which later steps
 * read. UnlockableSetup runs before SkillSetup because PassiveSetup reads AdrUnlockDef. The hooks
 * compare bodies against the BuffDef fields created in NewBuffs, so those fields must be set
 * before any hook can fire.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using CalraTec.Achievements;
using CalraTec.Skills;
using CalraTec.Tools;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace CalraTec
{
    /// <summary>
    /// BepInEx will not load this plugin without R2API. The two soft dependencies only make BepInEx
    /// load those plugins first when they are installed.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.examplemodder1.SniperClassic", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.examplemodder2.Akali", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin("com.MineVik.MandoGaming", "Mando_Gaming", "1.1.8")]
    [R2APISubmoduleDependency(nameof(LoadoutAPI), nameof(LanguageAPI), nameof(EffectAPI), nameof(PrefabAPI), nameof(BuffAPI))]
    public class FMCBase : BaseUnityPlugin
    {
        #region Fields/Properties
        /// <summary>
        /// These are set once in NewBuffs. The RecalculateStats, TakeDamage, FixedUpdate and
        /// UpdateOverlays hooks all test bodies against them with HasBuff.
        /// </summary>
        public static BuffDef scorchDebuff, rollBuff, adrenaline;

        public static GameObject MicroMissile, MicroGhost, plasmaTracer, heavyTracer, sweepTracer, PlasmaOrbPF, GhostOrbPF;
        /// <summary>
        /// This is overwritten on each passive FixedUpdate from the current body's own buff state.
        /// Because it is static, its value only means something within the call that set it.
        /// </summary>
        public static bool hasAdrenaline = false;
        public static float DTSpeed = 1.19f;
        /// <summary>
        /// This holds the asset bundle read in Awake. PassiveSetup loads the "Training" and
        /// "SecondWind" sprites from it, so it must be loaded before SkillSetup runs.
        /// </summary>
        public static AssetBundle Icons;
        public static Material plasmaMaterial;

        /// <summary>
        /// These three colors are used only as the buff colors of scorchDebuff, rollBuff and
        /// adrenaline in NewBuffs.
        /// </summary>
        private static readonly Color shatterColor = new Color(0.2f, 0.1f, 0.055f);
        private static readonly Color shieldColor = new Color(0.9f, 0.8f, 0.3f);
        private static readonly Color adrenalineColor = new Color(0.6f, 0.3f, 0.25f);

        public static UnityEvent targetFoundEvent, targetLostEvent;

        public static bool shatterCheck = true, adrenalineTierTwo = false, bodyInit;
        public static string[] stunKeyword;
        public static string modPrefix = $"@{nameof(CalraTec)}+skillicons";

        public static GameObject PhaseFlare;
        public static Vector3 MicroVector = new Vector3(0.9f, 0.9f, 0.9f);
        public static Vector3 MicroGhostVector = new Vector3(0.3f, 0.3f, 0.3f);

        public static bool RoundLightning = false;
        internal static List<GameObject> projectilePrefabList = new List<GameObject>();

        public static GameObject commandoBodyPrefab;
        /// <summary>
        /// UnlockableSetup assigns each of these only when its matching toggle is on, and otherwise
        /// it stays null. AdrUnlockDef is assigned unconditionally.
        /// </summary>
        public static UnlockableDef AdrUnlockDef, BeamUnlockDef, HeavyUnlockDef, MislUnlockDef, FlareUnlockDef, OrbUnlockDef, SweepUnlockDef;
        #endregion
        #region Config
        /// <summary>
        /// BaseConfigSetup creates this file. The ConfigEntry properties below are bound into it
        /// and read during setup and inside the hooks.
        /// </summary>
        public static ConfigFile FMConfig { get; set; }
        public static ConfigEntry<bool> FixRoll { get; set; }
        public static ConfigEntry<bool> FixSlide { get; set; }
        public static ConfigEntry<bool> FixSlideJump { get; set; }
        public static ConfigEntry<bool> TogglePassive { get; set; }
        public static ConfigEntry<bool> ToggleHeavyCD { get; set; }
        public static ConfigEntry<bool> ToggleAchievements { get; set; }
        /// <summary>
        /// This value is added to the armor that orig computes, whenever a body carries rollBuff.
        /// </summary>
        public static ConfigEntry<int> RollArmorConfig { get; set; }
        public static ConfigEntry<bool> RollInvincibility { get; set; }
        public static ConfigEntry<bool> OldMissile { get; set; }
        public static ConfigEntry<bool> ToggleSweepBarrage { get; set; }
        public static ConfigEntry<bool> ToggleHeavyTap { get; set; }
        public static ConfigEntry<bool> TogglePlasmaTap { get; set; }
        public static ConfigEntry<bool> TogglePhaseMissile { get; set; }
        public static ConfigEntry<bool> ToggleMiniFlamethrower { get; set; }
        public static ConfigEntry<bool> ToggleSparkChaser { get; set; }
        public static ConfigEntry<bool> MicroRevert { get; set; }
        #endregion
        #region Start

        /// <summary>
        /// BepInEx calls this once when the plugin loads. Each step depends on the static state
        /// left by the one before it.
        /// </summary>
        public void Awake()
        {
            // Reads the whole embedded sound bank into a byte array and hands it to SoundAPI,
            // which registers it with the game's sound engine.
            using (System.IO.Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CalraTec.Properties.MGSoundbank.bnk"))
            {
                byte[] array = new byte[manifestResourceStream.Length];
                manifestResourceStream.Read(array, 0, array.Length);
                SoundAPI.SoundBanks.Add(array);
            }

            System.IO.Stream iconstream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CalraTec.Properties.skillicons");
            // The bundle, and the stream it reads from, stay open for the lifetime of the plugin,
            // because skill icons are loaded from it later.
            Icons = AssetBundle.LoadFromStream(iconstream);
            Debug.Log("MG asset setup complete.");

            // Must come before UnlockableSetup and SkillSetup, both of which read config toggles.
            BaseConfigSetup();

            NewBuffs();

            SkillData.PrefabSetup();

            // Registers AdrUnlockDef and the other unlockables. PassiveSetup, called from
            // SkillSetup, attaches AdrUnlockDef to the Second Wind variant, so this step must come
            // first.
            UnlockableSetup();

            SkillSetup();
            // Hooks are installed last, once the buffs they test for already exist.
            HookGaming();
        }
        #endregion
        #region Setup
        /// <summary>
        /// Edits the Commando body prefab loaded from Resources. Changes to its SkillFamily objects
        /// therefore apply to every Commando spawned afterwards. Rebalance always runs. Each new
        /// skill is added only when its toggle is true.
        /// </summary>
        private void SkillSetup()
        {
            commandoBodyPrefab = Resources.Load<GameObject>("prefabs/characterbodies/CommandoBody");
            SkillLocator locator = commandoBodyPrefab.GetComponent<SkillLocator>();

            SkillFamily PrimaryFamily = locator.primary.skillFamily;
            SkillFamily SecondFamily = locator.secondary.skillFamily;
            SkillFamily UtilFamily = locator.utility.skillFamily;
            SkillFamily SpecialFamily = locator.special.skillFamily;

            SkillEdits.Rebalance(locator);

            if (ToggleHeavyTap.Value)
                SkillData.HeavyTapSetup(PrimaryFamily);

            if (TogglePlasmaTap.Value)
                SkillData.AddLightningTap(PrimaryFamily);

            if (TogglePhaseMissile.Value)
                SkillData.AddShrapnel(SecondFamily);

            if (ToggleMiniFlamethrower.Value)
                SkillData.AddFlare(SecondFamily);

            if (ToggleSweepBarrage.Value)
                SkillData.AddSweepBarrage(SpecialFamily);

            if (ToggleSparkChaser.Value)
                SkillData.AddPlasmaOrb(SpecialFamily);

            if (FixRoll.Value)
                SkillData.ReplaceDive(UtilFamily);

            if (FixSlideJump.Value)
                SkillData.ReplaceSlide(UtilFamily);

            if (TogglePassive.Value)
            {
                // Adding a GenericSkill to the prefab creates an extra loadout slot. PassiveSetup
                // then gives that slot its own skill family.
                GenericSkill PassiveSkillSlot = commandoBodyPrefab.AddComponent<GenericSkill>();
                PassiveSetup(PassiveSkillSlot);
                Debug.Log("Passives enabled.");
            }

            Debug.Log("MG skill setup complete.");
        }

        private void BaseConfigSetup()
        {
            // The true argument makes BepInEx write the file out when it is created, so default
            // values appear on disk.
            FMConfig = new ConfigFile(Paths.ConfigPath + @"\MandoGaming.cfg", true);

            // These two calls run after FMConfig is assigned and before the Bind calls below.
            SkillEdits.RebalanceConfig();

            SkillData.NewSkillConfig();

            TogglePassive = FMConfig.Bind<bool>("Modded", "Toggle Passive", false, "Toggles whether Passive skills are enabled for Commando, as well as the Gaming achievement. Disabled by default.");

            // When this is false, PassiveSetup leaves the Second Wind variant without an
            // unlockable.
            ToggleAchievements = FMConfig.Bind<bool>("Modded", "Toggle Achievements", true, "Set this to false to bypass needing achievements for skills, although you can still obtain them normally.");

            Debug.Log("MG config setup complete.");
        }

        /// <summary>
        /// Builds a two-variant family for the slot added in SkillSetup. Both SkillDefs use
        /// BaseState on the Weapon machine, so picking either one does nothing when it activates.
        /// Their effects come from the onBodyStart handler below and from the FixedUpdate and
        /// RecalculateStats hooks, which read the chosen skill by name.
        /// </summary>
        private void PassiveSetup(GenericSkill SF)
        {
            SkillDef PassiveDef = ScriptableObject.CreateInstance<SkillDef>();
            PassiveDef.activationState = new SerializableEntityStateType(typeof(BaseState));
            PassiveDef.activationStateMachineName = "Weapon";
            PassiveDef.skillDescriptionToken = "Through scavenging parts around the world, you gain an <style=cIsUtility>additional</style> boost to stats upon leveling up.";
            PassiveDef.skillName = "FMC_PASSIVE_MILITARYTRAINING";
            PassiveDef.skillNameToken = "Collector";
            PassiveDef.icon = Icons.LoadAsset<Sprite>("Training");

            SkillDef AdrenalineDef = ScriptableObject.CreateInstance<SkillDef>();
            AdrenalineDef.activationState = new SerializableEntityStateType(typeof(BaseState));
            AdrenalineDef.activationStateMachineName = "Weapon";
            AdrenalineDef.skillDescriptionToken = "When below 50% health, gain <style=cIsDamage>10% of your current attack and move speed</style>. This effect <style=cIsDeath>doubles</style> at 25% health.";
            AdrenalineDef.skillName = "FMC_PASSIVE_ADRENALINE";
            AdrenalineDef.skillNameToken = "Second Wind";
            AdrenalineDef.icon = Icons.LoadAsset<Sprite>("SecondWind");

            SkillFamily PassiveFamily = ScriptableObject.CreateInstance<SkillFamily>();
            PassiveFamily.variants = new SkillFamily.Variant[2];
            // Variant 0 is Collector with no unlockable, so it is always available. The handlers
            // find this slot by checking that variant 0 is the FMC_PASSIVE_MILITARYTRAINING def.
            PassiveFamily.variants[0] = new SkillFamily.Variant
            {
                skillDef = PassiveDef,
                unlockableDef = null,
                viewableNode = new ViewablesCatalog.Node(PassiveDef.skillName, false, null)
            };
            UnlockableDef AdrenalineUnlockable = AdrUnlockDef;
            if (!ToggleAchievements.Value)
            {
                AdrenalineUnlockable = null; //If achievements are disabled, the skill needs no unlock.
            }
            PassiveFamily.variants[1] = new SkillFamily.Variant
            {
                skillDef = AdrenalineDef,
                unlockableDef = AdrenalineUnlockable,
                viewableNode = new ViewablesCatalog.Node(AdrenalineDef.skillName, false, null)
            };

            // The defs and family are registered with LoadoutAPI so that the game's catalogs and
            // loadout screen know about them.
            LoadoutAPI.AddSkillDef(PassiveDef);
            LoadoutAPI.AddSkillDef(AdrenalineDef);
            LoadoutAPI.AddSkillFamily(PassiveFamily);

            // Sets the slot's private _skillFamily field through reflection, because the slot was
            // added at runtime and has no family assigned.
            SF.SetFieldValue("_skillFamily", PassiveFamily);

            // On every CharacterMaster Awake, subscribes to that master's onBodyStart event. This
            // runs each time the master spawns a body, so the bonus is applied anew to every body
            // instance.
            On.RoR2.CharacterMaster.Awake += (orig, self) =>
            {
                orig(self);
                self.onBodyStart += (body) =>
                {
                    if (body.bodyIndex == SurvivorCatalog.GetBodyIndexFromSurvivorIndex(RoR2Content.Survivors.Commando.survivorIndex))
                    {
                        // Picks the slot whose family's first variant is Collector, which is the
                        // slot this method filled, and reads the name of the skill currently
                        // selected in it.
                        string PassiveSkill = body.GetComponentsInChildren<GenericSkill>().FirstOrDefault(x => x.skillFamily.variants[0].skillDef.skillName == "FMC_PASSIVE_MILITARYTRAINING").skillDef.skillName;
                        if (PassiveSkill != null && body.baseNameToken == "COMMANDO_BODY_NAME")
                        {
                            // Only Collector changes stats here. Second Wind is handled in
                            // HealthComponent_FixedUpdate. These increments raise the per-level
                            // growth values of this body instance only, so the bonus grows as the
                            // body levels up and the prefab is left unchanged.
                            if (PassiveSkill == "FMC_PASSIVE_MILITARYTRAINING")
                            {
                                body.levelRegen += 0.1f;
                                body.levelMoveSpeed += 0.05f;
                                body.levelAttackSpeed += 0.01f;
                                body.levelCrit += 0.5f;
                                body.levelArmor += 0.5f;
                            }

                        }
                    }
                };
            };
        }
        #endregion
        #region NewBuffs/Unlockables

        /// <summary>
        /// Creates three non-stacking buffs and registers each through BuffAPI. Only scorchDebuff
        /// is flagged as a debuff. The icons reuse existing game sprites.
        /// </summary>
        private void NewBuffs()
        {
            scorchDebuff = ScriptableObject.CreateInstance<BuffDef>();
            scorchDebuff.buffColor = shatterColor;
            scorchDebuff.canStack = false;
            scorchDebuff.eliteDef = null;
            scorchDebuff.iconSprite = Resources.Load<Sprite>("Textures/BuffIcons/texBuffPulverizeIcon");
            scorchDebuff.isDebuff = true;
            scorchDebuff.name = "CommandoScorchDebuff";
            BuffAPI.Add(new CustomBuff(scorchDebuff));

            rollBuff = ScriptableObject.CreateInstance<BuffDef>();
            rollBuff.buffColor = shieldColor;
            rollBuff.canStack = false;
            rollBuff.eliteDef = null;
            rollBuff.iconSprite = Resources.Load<Sprite>("Textures/BuffIcons/texBuffGenericShield");
            rollBuff.isDebuff = false;
            rollBuff.name = "CommandoArmorBuff";
            BuffAPI.Add(new CustomBuff(rollBuff));

            adrenaline = ScriptableObject.CreateInstance<BuffDef>();
            adrenaline.buffColor = adrenalineColor;
            adrenaline.canStack = false;
            adrenaline.eliteDef = null;
            adrenaline.iconSprite = Resources.Load<Sprite>("Textures/BuffIcons/texMovespeedBuffIcon");
            adrenaline.isDebuff = false;
            adrenaline.name = "CommandoAdrenaline";
            BuffAPI.Add(new CustomBuff(adrenaline));

            Debug.Log("MG status conditions setup complete.");
        }

        /// <summary>
        /// Each enabled skill gets its achievement name, description and unlockable-name tokens,
        /// then an unlockable registered by achievement type. The adrenaline unlockable is
        /// registered regardless of any toggle, because PassiveSetup reads it.
        /// </summary>
        private void UnlockableSetup()
        {
            if (ToggleHeavyTap.Value)
            {
                LanguageAPI.Add("CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_NAME", "Commando: Tapped Out");
                LanguageAPI.Add("CALRATEC_HEAVYTAPUNLOCK_ACHIEVEMENT_DESC", "As Commando, complete the first three stages without using your Primary skill.");
                LanguageAPI.Add("CALRATEC_HEAVYTAPUNLOCK_UNLOCKABLE_NAME", "Tapped Out");
                HeavyUnlockDef = Achievements.UnlockableSetup.AddUnlockable<HeavyPistolUnlock>(true);
            }

            if (TogglePlasmaTap.Value)
            {
                LanguageAPI.Add("CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_NAME", "Commando: Blitz");
                LanguageAPI.Add("CALRATEC_BEAMTAPUNLOCK_ACHIEVEMENT_DESC", "As Commando, complete the 5th Teleporter event before 22:30 has passed. (Rainstorm or higher)");
                LanguageAPI.Add("CALRATEC_BEAMTAPUNLOCK_UNLOCKABLE_NAME", "Blitz");
                BeamUnlockDef = Achievements.UnlockableSetup.AddUnlockable<BeamPistolUnlock>(true);
            }

            if (TogglePhaseMissile.Value)
            {
                LanguageAPI.Add("CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_NAME", "Commando: Bakuretsu");
                LanguageAPI.Add("CALRATEC_MICROMISSILEUNLOCK_ACHIEVEMENT_DESC", "As Commando, obtain at least 10 explosive items.");
                LanguageAPI.Add("CALRATEC_MICROMISSILEUNLOCK_UNLOCKABLE_NAME", "Bakuretsu");
                MislUnlockDef = Achievements.UnlockableSetup.AddUnlockable<MicroMissileUnlock>(true);
            }

            LanguageAPI.Add("CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_NAME", "Commando: Just a Young Gun");
            LanguageAPI.Add("CALRATEC_ADRENALINEUNLOCK_ACHIEVEMENT_DESC", "As Commando, prove that you are your own worst enemy.");
            LanguageAPI.Add("CALRATEC_ADRENALINEUNLOCK_UNLOCKABLE_NAME", "Just a Young Gun");
            AdrUnlockDef = Achievements.UnlockableSetup.AddUnlockable<AdrenalineUnlock>(true);

            if (ToggleMiniFlamethrower.Value)
            {
                LanguageAPI.Add("CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_NAME", "Axiom Verge");
                LanguageAPI.Add("CALRATEC_FLAREROUNDUNLOCK_ACHIEVEMENT_DESC", "Seek out the area described by a Sudran Proverb, then type out its code.");
                LanguageAPI.Add("CALRATEC_FLAREROUNDUNLOCK_UNLOCKABLE_NAME", "Axiom Verge");
                FlareUnlockDef = Achievements.UnlockableSetup.AddUnlockable<FlareRoundUnlock>(true);
            }

            if (ToggleSparkChaser.Value)
            {
                LanguageAPI.Add("CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_NAME", "Commando: Judgement");
                LanguageAPI.Add("CALRATEC_PLASMAORBUNLOCK_ACHIEVEMENT_DESC", "As Commando, complete Void Fields on Rainstorm or higher after looping at least once.");
                LanguageAPI.Add("CALRATEC_PLASMAORBUNLOCK_UNLOCKABLE_NAME", "Judgement");
                OrbUnlockDef = Achievements.UnlockableSetup.AddUnlockable<PlasmaOrbUnlock>(true);
            }

            if (ToggleSweepBarrage.Value)
            {
                LanguageAPI.Add("CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_NAME", "Commando: More Dakka");
                LanguageAPI.Add("CALRATEC_SWEEPBARRAGEUNLOCK_ACHIEVEMENT_DESC", "As Commando, fire 20 bullets from a single use of Suppressive Fire.");
                LanguageAPI.Add("CALRATEC_SWEEPBARRAGEUNLOCK_UNLOCKABLE_NAME", "More Dakka");
                SweepUnlockDef = Achievements.UnlockableSetup.AddUnlockable<SweepBarrageUnlock>(true);
            }

            // Content pack assembly goes through ContentPacks.AddContent, which hands this
            // plugin's content to the game during that step.
            On.RoR2.ContentManager.SetContentPacks += ContentPacks.AddContent;

            Debug.Log("MG unlockable setup complete.");
        }
        #endregion
        #region Hooks
        /// <summary>
        /// The RecalculateStats, TakeDamage and UpdateOverlays hooks are always installed. The
        /// FixedUpdate hook, the only code here that grants or removes the adrenaline buff, is
        /// installed only when the passive slot is enabled.
        /// </summary>
        private void HookGaming()
        {
            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            if (TogglePassive.Value)
            {
                On.RoR2.HealthComponent.FixedUpdate += HealthComponent_FixedUpdate;
            }
            On.RoR2.CharacterModel.UpdateOverlays += CharacterModel_UpdateOverlays;

            Debug.Log("MG hook setup complete. Time for gaming...");
        }

        /// <summary>
        /// Runs orig first, then changes the stats it computed, using reflection because their
        /// setters are not public. The branches form an else-if chain, so only the first buff found
        /// applies. A scorched body that also has rollBuff gets only the 25 armor loss. For
        /// example, 20 armor becomes -5 and the roll armor is not added.
        /// </summary>
        private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);
            if (self && self.HasBuff(scorchDebuff))
            {
                // The 25 comes off the armor value that orig computed, so it can push armor below
                // zero.
                self.SetPropertyValue("armor", self.armor - 25f);
            }
            else if (self && self.HasBuff(rollBuff))
            {
                self.SetPropertyValue("armor", self.armor + FMCBase.RollArmorConfig.Value);
            }
            else if (self && self.HasBuff(adrenaline)) //Passive
            {
                // The multipliers act on stats that orig already computed. With a base move speed
                // of 7, tier one gives 7.7 and tier two, at a quarter of this body's health, 8.4.
                if (self.healthComponent.combinedHealthFraction <= 0.25f)
                {
                    self.SetPropertyValue("moveSpeed", self.moveSpeed * 1.2f);
                    self.SetPropertyValue("attackSpeed", self.attackSpeed * 1.2f);
                }
                else
                {
                    self.SetPropertyValue("moveSpeed", self.moveSpeed * 1.1f);
                    self.SetPropertyValue("attackSpeed", self.attackSpeed * 1.1f);
                }
            }
        }

        /// <summary>
        /// Checks, one after another, for an attacker, a victim with a CharacterBody, the
        /// BonusToLowHealth flag and an attacker whose body token is COMMANDO_BODY_NAME. Only a hit
        /// that passes every check is changed.
        /// </summary>
        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo di)
        {
            if (di.attacker != null)
            {
                if (self != null)
                {
                    if (self.GetComponent<CharacterBody>() != null)
                    {
                        if (di.damageType.HasFlag(DamageType.BonusToLowHealth))
                        {
                            if ((bool)di.attacker.GetComponent<CharacterBody>())
                            {
                                if (di.attacker.GetComponent<CharacterBody>().baseNameToken == "COMMANDO_BODY_NAME")
                                {
                                    // Commando hits that carry the BonusToLowHealth flag lose that
                                    // flag here and apply a 2.5 second scorch instead. The hit's
                                    // other flags stay.
                                    di.damageType &= ~DamageType.BonusToLowHealth;
                                    // The scorch is added before orig processes the hit. The
                                    // RecalculateStats hook then applies the armor loss to the
                                    // victim's stats.
                                    self.GetComponent<CharacterBody>().AddTimedBuff(scorchDebuff, 2.5f, 1);
                                }
                            }
                        }
                    }
                }
            }
            // Every hit reaches orig, whether or not it was changed above.
            orig(self, di);
        }

        /// <summary>
        /// Runs for each HealthComponent on every physics tick, before orig. For a Commando body
        /// whose passive slot holds Second Wind, it adds the adrenaline buff at or below half
        /// health and removes it above half. At exactly 0.5 the buff is added, and at 0.51 it is
        /// removed.
        /// </summary>
        private void HealthComponent_FixedUpdate(On.RoR2.HealthComponent.orig_FixedUpdate orig, HealthComponent self)
        {
            if (self.body.bodyIndex == SurvivorCatalog.GetBodyIndexFromSurvivorIndex(RoR2Content.Survivors.Commando.survivorIndex))
            {
                string PassiveSkill = self.body.GetComponentsInChildren<GenericSkill>().FirstOrDefault(x => x.skillFamily.variants[0].skillDef.skillName == "FMC_PASSIVE_MILITARYTRAINING").skillDef.skillName;
                if (PassiveSkill != null && self.body.baseNameToken == "COMMANDO_BODY_NAME")
                {
                    if (PassiveSkill == "FMC_PASSIVE_ADRENALINE")
                    {
                        // The current buff state is checked first, so AddBuff and RemoveBuff each
                        // fire only on a crossing of the 50% line and not on every tick.
                        hasAdrenaline = self.body.HasBuff(adrenaline);
                        if (((self.combinedHealthFraction) <= 0.5f) && !(hasAdrenaline))
                        {
                            self.body.AddBuff(adrenaline);
                            Debug.Log("Adrenaline activated.");
                        }
                        if (((self.combinedHealthFraction) > 0.5f) && (hasAdrenaline))
                        {
                            self.body.RemoveBuff(adrenaline);
                        }
                        // adrenalineTierTwo is one static flag shared by every body. It marks the 25%
                        // tier for the log; RecalculateStats reads each body's own health for it.
                        if (((self.combinedHealthFraction) <= 0.25f) && !(adrenalineTierTwo))
                        {
                            adrenalineTierTwo = true;
                            Debug.Log("Adrenaline II activated.");
                        }
                        if (((self.combinedHealthFraction) > 0.25f) && (adrenalineTierTwo))
                        {
                            adrenalineTierTwo = false;
                        }
                    }
                }
            }
            orig(self);
        }

        /// <summary>
        /// After orig, a body that has the adrenaline buff and no AdrenalineOverlay component gets
        /// one, plus a TemporaryOverlay using the matFullCrit material. The AdrenalineOverlay
        /// component marks the body, so the overlay is created only once per body while it has no
        /// such component.
        /// </summary>
        private void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self)
        {
            orig(self);
            if ((bool)self)
            {
                if ((bool)self.body && self.body.HasBuff(adrenaline))
                {
                    AdrenalineOverlay adrenalineOverlay = self.body.GetComponent<AdrenalineOverlay>();
                    if (!adrenalineOverlay)
                    {
                        adrenalineOverlay = self.body.gameObject.AddComponent<AdrenalineOverlay>();
                        adrenalineOverlay.Body = self.body;

                        var temporaryOverlay = self.gameObject.AddComponent<TemporaryOverlay>();
                        // An infinite duration keeps the overlay on the model. It ends only if
                        // something else ends or destroys it.
                        temporaryOverlay.duration = float.PositiveInfinity;
                        temporaryOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
                        temporaryOverlay.animateShaderAlpha = true;
                        temporaryOverlay.destroyComponentOnEnd = true;
                        temporaryOverlay.originalMaterial = Resources.Load<Material>("Materials/matFullCrit");
                        temporaryOverlay.AddToCharacerModel(self);
                        // The AdrenalineOverlay component stores both the body and the overlay it
                        // created.
                        adrenalineOverlay.Overlay = temporaryOverlay;
                    }
                }
            }
        }
        #endregion
    }
}
