/*
 * Builds the Commando skill content for a Risk of Rain 2 mod. It binds config toggles, clones and
 * retunes projectile and tracer prefabs, and creates SkillDefs that are appended to a passed
 * SkillFamily or overwrite its existing variants. The config entries, prefabs, effect events and
 * unlock defs are static fields inherited from FMCBase and shared by every method. NewSkillConfig
 * has to run before PrefabSetup and the Add methods, because those read the entries' Value. Each
 * Add method registers its def with LoadoutAPI, grows the family's variant array by one and fills
 * the new last slot.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using System;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.Skills.SkillFamily;

namespace CalraTec
{
    //Methods for editing base game commando skills
    class SkillData : FMCBase
    {
        /// <summary>
        /// Binds the skill toggles under the "Modded" section and stores each entry in a shared
        /// static field that later methods read through Value. Every toggle defaults to true except
        /// the two Phase Missile options, which default to false.
        /// </summary>
        internal static void NewSkillConfig()
        {
            ToggleHeavyTap = FMConfig.Bind<bool>("Modded", "Enable Heavy Tap", true, "Disable this to remove Heavy Tap and the Tapped Out achievement.");
            // Read by HeavyTapSetup: false selects AddHeavyTap (the legacy def) and true selects
            // AddHeavyTap2.
            ToggleHeavyCD = FMConfig.Bind<bool>("Modded", "Toggle Heavy Tap CD", true, "Toggles whether the cooldown-based variant of Heavy Tap is used - set to false to use the legacy version which acts closer to RoR1's Double Tap.");
            TogglePlasmaTap = FMConfig.Bind<bool>("Modded", "Enable Plasma Tap", true, "Disable this to remove Plasma Tap and the Judgement achievement.");
            TogglePhaseMissile = FMConfig.Bind<bool>("Modded", "Enable Phase Missile", true, "Disable this to remove Phase Missile and the Bakuretsu achievement.");
            // Read twice: in PrefabSetup, true skips the whole homing block, and in AddShrapnel it
            // picks the non-homing description token.
            OldMissile = FMConfig.Bind<bool>("Modded", "Non-Homing Phase Missile", false, "Removes Phase Missile's homing effect.");
            // Read in PrefabSetup to choose the missile ghost and impact effect, and in
            // AddShrapnel to choose the icon; the projectile stats do not depend on it.
            MicroRevert = FMConfig.Bind<bool>("Modded", "Legacy Missile", false, "Reverts Phase Missile to its pre-1.1.0 equivalent, Micro Missile. This only changes appearance/sound - it'll retain any updated stats in future updates.");
            ToggleMiniFlamethrower = FMConfig.Bind<bool>("Modded", "Enable Mini Flamethrower", true, "Disable this to remove Mini Flamethrower and its achievement.");
            ToggleSweepBarrage = FMConfig.Bind<bool>("Modded", "Enable Sweep Barrage", true, "Disable this to remove Sweep Barrage and the More Dakka achievement.");
            ToggleSparkChaser = FMConfig.Bind<bool>("Modded", "Enable Spark Chaser", true, "Disable this to remove Spark Chaser and the Judgement achievement.");
        }

        //Initialize modded prefabs
        internal static void PrefabSetup()
        {
            // Clones the FMJ projectile as the base for the orb. The ghost clone passes false so
            // it is not registered as a network prefab, since only the projectile itself needs a
            // network identity.
            PlasmaOrbPF = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/projectiles/FMJ"), "commandoPlasmaOrb");
            GhostOrbPF = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/projectileghosts/RoboBallProjectileGhost"), "commandoGhostOrb", false);
            // The ghost is scaled a little larger than the projectile (2.7 against 2.4), so the
            // visible orb slightly exceeds the object that carries the overlap hitbox.
            Vector3 OrbScale = new Vector3(2.4f,2.4f,2.4f);
            Vector3 GhostOrbScale = new Vector3(2.7f, 2.7f, 2.7f);
            PlasmaOrbPF.transform.localScale = OrbScale;
            GhostOrbPF.transform.localScale = GhostOrbScale;
            // Retunes the overlap attack the FMJ base already carries, so the orb damages what it
            // passes through at full projectile damage with a 0.6 proc coefficient.
            var plasmaOverlap = PlasmaOrbPF.GetComponent<ProjectileOverlapAttack>();
            plasmaOverlap.fireFrequency = 5f;
            plasmaOverlap.overlapProcCoefficient = 0.6f;
            plasmaOverlap.damageCoefficient = 1f;
            var plasmaSimple = PlasmaOrbPF.GetComponent<ProjectileSimple>();
            // Base speed of 10 units per second over a 4 second life; the curve set further down
            // scales this speed over time.
            plasmaSimple.desiredForwardSpeed = 10f;
            plasmaSimple.lifetime = 4f;
            // The FMJ base may lack this component, so it is added only when absent; either way
            // the settings below apply to one instance.
            var plasmaArc = PlasmaOrbPF.GetComponent<ProjectileProximityBeamController>();
            if (plasmaArc == null)
                plasmaArc = PlasmaOrbPF.AddComponent<ProjectileProximityBeamController>();
            // Beam pulses every 0.22 s, about 4.5 per second, each able to fire up to 8 beams
            // within 9 units at 0.125 of the projectile's damage. Clearing the hit list on the
            // same 0.22 s interval lets a target be struck again on every pulse. The 0 to 180
            // degree filter excludes no direction, and 0 bounces stops beams from chaining.
            plasmaArc.attackFireCount = 8;
            plasmaArc.attackInterval = 0.22f;
            plasmaArc.attackRange = 9f;
            plasmaArc.listClearInterval = 0.22f;
            plasmaArc.minAngleFilter = 0f;
            plasmaArc.maxAngleFilter = 180f;
            plasmaArc.procCoefficient = 0.6f;
            plasmaArc.damageCoefficient = 0.125f;
            plasmaArc.bounces = 0;
            plasmaArc.lightningType = RoR2.Orbs.LightningOrb.LightningType.Loader;
            // updateAfterFiring makes ProjectileSimple reapply its velocity every frame, which the
            // steering below needs to change the flight path. The linear curve multiplies speed
            // from 1 at spawn to 2.5 at 2 s. At 1 s it is 1.75, so the orb travels at about 17.5
            // units per second.
            PlasmaOrbPF.GetComponent<ProjectileSimple>().updateAfterFiring = true;
            PlasmaOrbPF.GetComponent<ProjectileSimple>().enableVelocityOverLifetime = true;
            PlasmaOrbPF.GetComponent<ProjectileSimple>().velocityOverLifetime = AnimationCurve.Linear(0f, 1f, 2f, 2.5f);
            // The finder writes its target into ProjectileTargetComponent, and
            // ProjectileSteerTowardTarget turns toward that target at 60 degrees per second on all
            // axes. All three components must be present for homing to work.
            PlasmaOrbPF.AddComponent<ProjectileTargetComponent>();
            PlasmaOrbPF.AddComponent<ProjectileSteerTowardTarget>();
            PlasmaOrbPF.GetComponent<ProjectileSteerTowardTarget>().yAxisOnly = false;
            PlasmaOrbPF.GetComponent<ProjectileSteerTowardTarget>().rotationSpeed = 60;
            PlasmaOrbPF.AddComponent<ProjectileDirectionalTargetFinder>();
            // Wide 90 degree cone out to 25 units. The finder searches every 0.22 s even while it
            // has a target and may drop a target, so the orb can switch targets. There is no
            // line-of-sight test, and fliers are included at any altitude.
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().lookCone = 90f;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().lookRange = 25f;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().targetSearchInterval = 0.22f;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().onlySearchIfNoTarget = false;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().allowTargetLoss = true;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().testLoS = false;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().ignoreAir = false;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().flierAltitudeTolerance = Mathf.Infinity;

            // Borrows the found and lost UnityEvents from the lunar needle projectile's finder.
            // Assigning the reference shares that event object rather than building a new one. The
            // shared static fields are overwritten again in the missile block.
            targetFoundEvent = Resources.Load<GameObject>("prefabs/projectiles/LunarNeedleProjectile").GetComponent<ProjectileDirectionalTargetFinder>().onNewTargetFound;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().onNewTargetFound = targetFoundEvent;

            targetLostEvent = Resources.Load<GameObject>("prefabs/projectiles/LunarNeedleProjectile").GetComponent<ProjectileDirectionalTargetFinder>().onTargetLost;
            PlasmaOrbPF.GetComponent<ProjectileDirectionalTargetFinder>().onTargetLost = targetLostEvent;

            // Gives the orb its own scaled ghost in place of the FMJ visual.
            PlasmaOrbPF.GetComponent<ProjectileController>().ghostPrefab = GhostOrbPF;
            // Network registration lets clients spawn the projectile. Adding it to the shared list
            // keeps it with the mod's other projectile prefabs.
            PrefabAPI.RegisterNetworkPrefab(PlasmaOrbPF);

            projectilePrefabList.Add(PlasmaOrbPF);

            // The missile body is always cloned from PaladinRocket; only the ghost depends on
            // MicroRevert.
            MicroMissile = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/projectiles/PaladinRocket"), "commandoMicroMissile");
            if (!MicroRevert.Value)
                MicroGhost = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/projectileghosts/ElectricWormSeekerGhost"), "commandoMicroGhost", false);
            else
                MicroGhost = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/projectileghosts/MicroMissileGhost"), "commandoMicroGhost", false);

            // The scale vectors are shared static fields not set in this method.
            MicroMissile.transform.localScale = MicroVector;
            MicroGhost.transform.localScale = MicroGhostVector;

            // The one second stun matches the "Stunning" keyword in the skill text.
            MicroMissile.GetComponent<ProjectileDamage>().damageType = DamageType.Stun1s;
            var microSpeed = MicroMissile.GetComponent<ProjectileSimple>();
            // At 125 units per second for 4 s, a missile covers up to 500 units before any curve
            // scaling. With homing on, the curve raises its speed to 312.5 by 2 s.
            microSpeed.desiredForwardSpeed = 125f;
            microSpeed.lifetime = 4f;

            MicroMissile.GetComponent<ProjectileController>().ghostPrefab = MicroGhost;

            var micronade = MicroMissile.GetComponent<ProjectileImpactExplosion>();
            // With FalloffModel.None, every target inside the 6.25 radius takes full blast damage,
            // not reduced damage toward the edge.
            micronade.blastRadius = 6.25f;
            micronade.falloffModel = BlastAttack.FalloffModel.None;

            // The Vagrant explosion effect is swapped in only for the current look; the legacy
            // look keeps the rocket's own impact effect.
            if (!MicroRevert.Value)
                MicroMissile.GetComponent<ProjectileImpactExplosion>().impactEffect = Resources.Load<GameObject>("prefabs/effects/impacteffects/VagrantCannonExplosion");
            micronade.blastProcCoefficient = 0.8f;

            // The homing block runs only when OldMissile is false; otherwise the missile flies
            // straight at a constant 125.
            if (!OldMissile.Value)
            {
                MicroMissile.GetComponent<ProjectileSimple>().updateAfterFiring = true;
                MicroMissile.GetComponent<ProjectileSimple>().enableVelocityOverLifetime = true;
                MicroMissile.GetComponent<ProjectileSimple>().velocityOverLifetime = AnimationCurve.Linear(0f, 1f, 2f, 2.5f);
                MicroMissile.AddComponent<ProjectileTargetComponent>();
                MicroMissile.AddComponent<ProjectileSteerTowardTarget>();
                MicroMissile.GetComponent<ProjectileSteerTowardTarget>().yAxisOnly = false;
                // The missile turns faster than the orb, at 100 degrees per second against 60.
                MicroMissile.GetComponent<ProjectileSteerTowardTarget>().rotationSpeed = 100;
                MicroMissile.AddComponent<ProjectileDirectionalTargetFinder>();
                // Narrow 20 degree cone out to 35 units, searched every 0.1 s.
                // onlySearchIfNoTarget together with allowTargetLoss false makes the missile keep
                // the first target it acquires instead of switching.
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().lookCone = 20f;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().lookRange = 35f;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().targetSearchInterval = 0.1f;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().onlySearchIfNoTarget = true;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().allowTargetLoss = false;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().testLoS = false;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().ignoreAir = false;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().flierAltitudeTolerance = Mathf.Infinity;

                targetFoundEvent = Resources.Load<GameObject>("prefabs/projectiles/LunarNeedleProjectile").GetComponent<ProjectileDirectionalTargetFinder>().onNewTargetFound;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().onNewTargetFound = targetFoundEvent;

                targetLostEvent = Resources.Load<GameObject>("prefabs/projectiles/LunarNeedleProjectile").GetComponent<ProjectileDirectionalTargetFinder>().onTargetLost;
                MicroMissile.GetComponent<ProjectileDirectionalTargetFinder>().onTargetLost = targetLostEvent;
            }
            // Registration and listing run whether or not homing was added.
            PrefabAPI.RegisterNetworkPrefab(MicroMissile);

            projectilePrefabList.Add(MicroMissile);

            Debug.Log("MG projectile setup complete.");
        }

        /// <summary>
        /// Clones the Bandit shotgun tracer, recolors it blue and registers it as an effect, then
        /// adds exactly one Heavy Tap variant to the family. Which variant is added depends on
        /// ToggleHeavyCD. The tracer is registered before the variant is created.
        /// </summary>
        internal static void HeavyTapSetup(SkillFamily SFPrimary)
        {
            heavyTracer = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/effects/tracers/TracerBanditShotgun"), "heavyTap", false);
            if (heavyTracer.GetComponent<Tracer>() == null)
            {
                heavyTracer.AddComponent<Tracer>();
            }
            var heavyBeam = heavyTracer.GetComponent<Tracer>();
            // Both values scale whatever the source tracer had, so the beam is 1.8 times longer
            // and 1.5 times denser than the Bandit tracer.
            heavyBeam.length *= 1.8f;
            heavyBeam.beamDensity *= 1.5f;
            // Every child LineRenderer is recolored, from a lighter blue at the start to a dark
            // blue at the end.
            foreach (LineRenderer lineRenderer in heavyTracer.GetComponentsInChildren<LineRenderer>())
            {
                if (lineRenderer)
                {
                    lineRenderer.endColor = new Color(0.025f, 0.02f, 0.3f);
                    lineRenderer.startColor = new Color(0.2f, 0.175f, 0.7f);
                }
            }
            heavyTracer.AddComponent<VFXAttributes>();
            heavyTracer.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Medium;
            heavyTracer.GetComponent<VFXAttributes>().vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            // Registers the tracer with the effect catalog so that it can be spawned as an effect.
            EffectAPI.AddEffect(heavyTracer);

            if (!ToggleHeavyCD.Value)
            {
                AddHeavyTap(SFPrimary);
            }
            else
            {
                AddHeavyTap2(SFPrimary);
            }
        }

        /// <summary>
        /// Legacy Heavy Tap uses the HeavyPistol state. With stockToConsume 0 and one max stock,
        /// using the skill never lowers stock, so the 1 s recharge does not gate its use.
        /// </summary>
        public static void AddHeavyTap(SkillFamily SF)
        {
            LanguageAPI.Add("COMMANDO_PRIMARY_ALT1_NAME", "Heavy Tap (legacy)");
            LanguageAPI.Add("COMMANDO_PRIMARY_ALT1_DESCRIPTION", $"Shoot twice for <style=cIsDamage>2x130% damage</style> with no falloff.");
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.activationState = new SerializableEntityStateType(typeof(Skills.HeavyPistol));
            def.skillNameToken = "COMMANDO_PRIMARY_ALT1_NAME";
            def.skillName = "COMMANDO_PRIMARY_ALT1_NAME";
            def.activationStateMachineName = "Weapon";
            def.icon = Icons.LoadAsset<Sprite>("HeavyTap");
            def.resetCooldownTimerOnUse = true;
            def.isCombatSkill = true;
            def.cancelSprintingOnActivation = true;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.interruptPriority = InterruptPriority.Any;
            def.canceledFromSprinting = false;
            def.fullRestockOnAssign = true;
            def.skillDescriptionToken = "Shoot twice for <style=cIsDamage>2x130% damage</style> with no falloff.";
            def.baseMaxStock = 1;
            def.mustKeyPress = false;
            def.stockToConsume = 0;
            def.beginSkillCooldownOnSkillEnd = false;
            def.baseRechargeInterval = 1f;
            LoadoutAPI.AddSkillDef(def);
            // Resize keeps the existing variants and adds one empty slot at the end, which is
            // filled below. The order of the Add calls therefore sets the order of variants in the
            // loadout.
            Array.Resize(ref SF.variants, SF.variants.Length + 1);
            // When achievements are switched off, the unlockable is cleared so the variant is
            // usable without unlocking it.
            UnlockableDef unlock = HeavyUnlockDef;
            if (!ToggleAchievements.Value)
            {
                unlock = null;
            }
            // The viewable node uses the name token; its false argument is passed to the
            // ViewablesCatalog.Node constructor.
            SF.variants[SF.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = def,
                unlockableDef = unlock,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false)
            };
        }

        /// <summary>
        /// Cooldown-based Heavy Tap uses the HeavyPistol2 state and shares the legacy variant's
        /// token keys. HeavyTapSetup calls only one of the two, so only one def claims those keys.
        /// </summary>
        public static void AddHeavyTap2(SkillFamily SF)
        {
            LanguageAPI.Add("COMMANDO_PRIMARY_ALT1_NAME", "Heavy Tap");
            LanguageAPI.Add("COMMANDO_PRIMARY_ALT1_DESCRIPTION", $"Shoot twice for <style=cIsDamage>2x170% damage</style> with no falloff, gaining additional shots with higher attack speed. Holds up to 3.");
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.activationState = new SerializableEntityStateType(typeof(Skills.HeavyPistol2));
            def.skillNameToken = "COMMANDO_PRIMARY_ALT1_NAME";
            def.skillName = "COMMANDO_PRIMARY_ALT1_NAME";
            def.activationStateMachineName = "Weapon";
            def.icon = Icons.LoadAsset<Sprite>("HeavyTap");
            def.resetCooldownTimerOnUse = false;
            def.isCombatSkill = true;
            def.cancelSprintingOnActivation = true;
            // Holds up to 6 stocks and spends 1 per use. Because rechargeStock equals
            // baseMaxStock, one finished 2.75 s recharge refills all 6. The timer starts only when
            // the skill's state ends, and using the skill does not reset it.
            def.rechargeStock = 6;
            def.requiredStock = 1;
            def.interruptPriority = InterruptPriority.Any;
            def.canceledFromSprinting = false;
            def.fullRestockOnAssign = false;
            def.skillDescriptionToken = "Shoot twice for <style=cIsDamage>2x170% damage</style> with no falloff, gaining additional shots with higher attack speed. Holds up to 6.";
            def.baseMaxStock = 6;
            def.mustKeyPress = false;
            def.stockToConsume = 1;
            def.beginSkillCooldownOnSkillEnd = true;
            def.baseRechargeInterval = 2.75f;
            LoadoutAPI.AddSkillDef(def);
            Array.Resize(ref SF.variants, SF.variants.Length + 1);
            UnlockableDef unlock = HeavyUnlockDef;
            if (!ToggleAchievements.Value)
            {
                unlock = null;
            }
            SF.variants[SF.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = def,
                unlockableDef = unlock,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false)
            };
        }

        /// <summary>
        /// Registers the Plasma Tap and Arcing text, builds a thin blue tracer from the Huntress
        /// snipe tracer, then appends a BeamPistol variant. Its stock settings match legacy Heavy
        /// Tap: one stock that is never consumed.
        /// </summary>
        public static void AddLightningTap(SkillFamily SF)
        {
            LanguageAPI.Add("COMMANDO_PRIMARY_ALT2_NAME", "Plasma Tap");
            LanguageAPI.Add("COMMANDO_PRIMARY_ALT2_DESCRIPTION", $"Arcing. Fires close-range beams for <style=cIsDamage>2x110% damage</style>.");

            LanguageAPI.Add("KEYWORD_ARC", "<style=cKeywordName>Arcing</style><style=cSub>On impact with a wall, floor, or certain enemies, launches electricity at a nearby enemy and up to two more enemies for <style=cIsDamage>30% additional damage</style>.</style>");
            plasmaTracer = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/effects/tracers/TracerHuntressSnipe"), "beamTap", false);
            // Each component is added only when absent, so a component the source tracer already
            // has is reused rather than duplicated.
            if (plasmaTracer.GetComponent<EffectComponent>() == null)
            {
                plasmaTracer.AddComponent<EffectComponent>();
            }
            if (plasmaTracer.GetComponent<NetworkIdentity>() == null)
            {
                plasmaTracer.AddComponent<NetworkIdentity>();
            }
            if (plasmaTracer.GetComponent<VFXAttributes>() == null)
            {
                plasmaTracer.AddComponent<VFXAttributes>();
            }
            var plasmaBeam = plasmaTracer.GetComponent<Tracer>();
            // An absolute length of 30 replaces the source tracer's value rather than scaling it.
            plasmaBeam.length = 30f;
            plasmaTracer.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            plasmaTracer.GetComponent<VFXAttributes>().vfxIntensity = VFXAttributes.VFXIntensity.High;
            EffectAPI.AddEffect(plasmaTracer);
            // The head renderer is found by child name. Its material is copied before tinting, so
            // the tint goes onto this tracer's own material.
            LineRenderer plasmaDot = plasmaTracer.transform.Find("TracerHead").GetComponent<LineRenderer>();
            plasmaDot.startColor = new Color(0.1f, 0.2f, 0.7f);
            Material mat = UnityEngine.Object.Instantiate<Material>(plasmaDot.material);
            mat.SetColor("_TintColor", new Color(0.1f, 0.2f, 0.7f));
            plasmaDot.material = mat;
            // Start and end width are cut to 30 percent of the source widths.
            plasmaDot.startWidth *= 0.3f;
            plasmaDot.endWidth *= 0.3f;

            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.activationState = new SerializableEntityStateType(typeof(Skills.BeamPistol));
            def.skillNameToken = "COMMANDO_PRIMARY_ALT2_NAME";
            def.skillName = "COMMANDO_PRIMARY_ALT2_NAME";
            def.skillDescriptionToken = "COMMANDO_PRIMARY_ALT2_DESCRIPTION";
            def.activationStateMachineName = "Weapon";
            def.icon = Icons.LoadAsset<Sprite>("BeamTap");
            def.baseMaxStock = 1;
            def.baseRechargeInterval = 1f;
            def.beginSkillCooldownOnSkillEnd = false;
            def.canceledFromSprinting = false;
            def.fullRestockOnAssign = true;
            def.interruptPriority = InterruptPriority.Any;
            def.resetCooldownTimerOnUse = true;
            def.isCombatSkill = true;
            def.mustKeyPress = false;
            def.cancelSprintingOnActivation = true;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 0;
            // Attaches the Arcing keyword registered above so it shows with the skill.
            def.keywordTokens = new string[] { "KEYWORD_ARC" };
            LoadoutAPI.AddSkillDef(def);
            Array.Resize(ref SF.variants, SF.variants.Length + 1);
            UnlockableDef unlock = BeamUnlockDef;
            if (!ToggleAchievements.Value)
            {
                unlock = null;
            }
            SF.variants[SF.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = def,
                unlockableDef = unlock,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false)
            };
        }

        /// <summary>
        /// Overwrites the family's first variant in place instead of appending, so the family must
        /// already have at least one variant. The SkillDef is a shared object, so every holder of
        /// that def sees the change. The roll moves to the DodgeState2 state and holds 2 charges,
        /// each restored individually every 3 s.
        /// </summary>
        public static void ReplaceDive(SkillFamily SF)
        {
            //Replacing the first skill slot
            SkillDef SD = SF.variants[0].skillDef;
            SD.activationState = new SerializableEntityStateType(typeof(Skills.DodgeState2));
            SD.skillDescriptionToken = "<style=cIsDamage>Stunning</style>. Quickly roll forward while briefly gaining <style=cIsUtility>armor</style>. Hold up to 2.";
            // Registers the Stunning keyword text that the roll's keyword list refers to.
            LanguageAPI.Add("KEYWORD_ROLL", "<style=cKeywordName>Stunning</style><style=cSub>This skill deals no damage and cannot proc items, but will briefly stun enemies adjacent to Commando at the beginning of the roll.</style>");
            SD.keywordTokens = new string[] { "KEYWORD_ROLL" };
            SD.baseMaxStock = 2;
            SD.rechargeStock = 1;
            SD.baseRechargeInterval = 3f;
        }

        /// <summary>
        /// Overwrites the second variant in place, so the family needs at least two variants. Only
        /// the state and description change; stock and cooldown keep their existing values.
        /// </summary>
        public static void ReplaceSlide(SkillFamily SF)
        {
            //Replacing the second skill slot
            SkillDef SD = SF.variants[1].skillDef;
            SD.activationState = new SerializableEntityStateType(typeof(Skills.SlideState2));
            SD.skillDescriptionToken = "<style=cIsUtility>Slide</style> on the ground for a short distance, or gain a <style=cIsUtility>second jump</style> in the air. You can <style=cIsDamage>fire while using this skill</style>.";
        }

        /// <summary>
        /// Phase Missile registers both description tokens and picks the non-homing one when
        /// OldMissile is true, matching whether PrefabSetup added homing. The icon follows
        /// MicroRevert in the same way as the prefab's look. The 3 s cooldown begins when the
        /// LoadMissile state ends, so time spent charging does not count toward it.
        /// </summary>
        public static void AddShrapnel(SkillFamily SF)
        {
            LanguageAPI.Add("COMMANDO_SECONDARY_ALT2_NAME", "Phase Missile");
            LanguageAPI.Add("COMMANDO_SECONDARY_ALT2_DESCRIPTION", $"<style=cIsDamage>Stunning</style>. Charge up a volley of 3-6 missiles that home in and explode for <style=cIsDamage>180% damage</style> each.");
            LanguageAPI.Add("COMMANDO_SECONDARY_ALT2_DESCRIPTION2", $"<style=cIsDamage>Stunning</style>. Charge up a volley of 3-6 missiles that explode for <style=cIsDamage>180% damage</style> each.");
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.activationState = new SerializableEntityStateType(typeof(Skills.LoadMissile));
            def.skillNameToken = "COMMANDO_SECONDARY_ALT2_NAME";
            def.skillName = "COMMANDO_SECONDARY_ALT2_NAME";
            def.skillDescriptionToken = "COMMANDO_SECONDARY_ALT2_DESCRIPTION";
            if (OldMissile.Value)
            {
                def.skillDescriptionToken = "COMMANDO_SECONDARY_ALT2_DESCRIPTION2";
            }
            // The keyword list comes from a shared static field not set here.
            def.keywordTokens = stunKeyword;
            def.activationStateMachineName = "Weapon";
            Sprite skillSprite = null;
            if (!MicroRevert.Value)
                skillSprite = Icons.LoadAsset<Sprite>("MicroMissile");
            else
                skillSprite = Icons.LoadAsset<Sprite>("OldMissile");

            def.icon = skillSprite;
            def.baseMaxStock = 1;
            def.baseRechargeInterval = 3f;
            def.beginSkillCooldownOnSkillEnd = true;
            def.canceledFromSprinting = false;
            def.fullRestockOnAssign = false;
            def.interruptPriority = InterruptPriority.PrioritySkill;
            def.resetCooldownTimerOnUse = false;
            def.isCombatSkill = true;
            def.mustKeyPress = false;
            def.cancelSprintingOnActivation = true;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            LoadoutAPI.AddSkillDef(def);
            Array.Resize(ref SF.variants, SF.variants.Length + 1);
            UnlockableDef unlock = MislUnlockDef;
            if (!ToggleAchievements.Value)
            {
                unlock = null;
            }
            SF.variants[SF.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = def,
                unlockableDef = unlock,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false)
            };
        }

        /// <summary>
        /// Mini Flamethrower runs the FireFlareRound state. It is the only def here with
        /// canceledFromSprinting set to true, so sprinting ends it. Its Skill interrupt priority is
        /// lower than the PrioritySkill used by the other secondary and the specials.
        /// </summary>
        public static void AddFlare(SkillFamily SF)
        {
            LanguageAPI.Add("COMMANDO_SECONDARY_ALT3_NAME", "Mini Flamethrower");
            LanguageAPI.Add("COMMANDO_SECONDARY_ALT3_DESCRIPTION", $"<style=cIsDamage>Scorching</style>. Fire a stream of flame that deals 720% total damage, scaling with attack speed. <style=cIsUtility>Pushes you backwards</style> if you are airborne.");
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.activationState = new SerializableEntityStateType(typeof(Skills.FireFlareRound));
            def.skillNameToken = "COMMANDO_SECONDARY_ALT3_NAME";
            def.skillName = "COMMANDO_SECONDARY_ALT3_NAME";
            def.skillDescriptionToken = "COMMANDO_SECONDARY_ALT3_DESCRIPTION";
            def.keywordTokens = new string[] { "KEYWORD_SHATTERING" };
            def.activationStateMachineName = "Weapon";
            def.icon = Icons.LoadAsset<Sprite>("dingergisbar");
            def.baseMaxStock = 1;
            def.baseRechargeInterval = 3f;
            def.beginSkillCooldownOnSkillEnd = true;
            def.canceledFromSprinting = true;
            def.fullRestockOnAssign = false;
            def.interruptPriority = InterruptPriority.Skill;
            def.resetCooldownTimerOnUse = false;
            def.isCombatSkill = true;
            def.mustKeyPress = false;
            def.cancelSprintingOnActivation = true;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            LoadoutAPI.AddSkillDef(def);
            Array.Resize(ref SF.variants, SF.variants.Length + 1);
            UnlockableDef unlock = FlareUnlockDef;
            if (!ToggleAchievements.Value)
            {
                unlock = null;
            }
            SF.variants[SF.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = def,
                unlockableDef = unlock,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false)
            };
        }

        /// <summary>
        /// Builds a pink-red tracer from Commando's boost tracer the same way HeavyTapSetup builds
        /// its tracer, then appends a FireMGSweepBarrage variant. Its 7 s cooldown starts at
        /// activation rather than when the state ends.
        /// </summary>
        public static void AddSweepBarrage(SkillFamily SF)
        {
            sweepTracer = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/effects/tracers/TracerCommandoBoost"), "sweepBarrage", false);
            if (sweepTracer.GetComponent<Tracer>() == null)
            {
                sweepTracer.AddComponent<Tracer>();
            }
            // Every child LineRenderer is recolored, from pink at the start to red at the end.
            foreach (LineRenderer lineRenderer in sweepTracer.GetComponentsInChildren<LineRenderer>())
            {
                if (lineRenderer)
                {
                    lineRenderer.endColor = new Color(0.75f, 0.1f, 0.2f);
                    lineRenderer.startColor = new Color(1f, 0.2f, 0.5f);
                }
            }
            sweepTracer.AddComponent<VFXAttributes>();
            sweepTracer.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Medium;
            sweepTracer.GetComponent<VFXAttributes>().vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            EffectAPI.AddEffect(sweepTracer);

            LanguageAPI.Add("COMMANDO_SPECIAL_CONFG_NAME", "Sweep Barrage");
            LanguageAPI.Add("COMMANDO_SPECIAL_CONFG_DESCRIPTION", $"Fire a minimum of 4 shots that <style=cIsDamage>randomly seek nearby enemies</style> in front of you, dealing <style=cIsDamage>325% damage</style> each.");
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.activationState = new SerializableEntityStateType(typeof(Skills.FireMGSweepBarrage));
            def.skillNameToken = "COMMANDO_SPECIAL_CONFG_NAME";
            def.skillName = "COMMANDO_SPECIAL_CONFG_NAME";
            def.skillDescriptionToken = "COMMANDO_SPECIAL_CONFG_DESCRIPTION";
            def.activationStateMachineName = "Weapon";
            def.icon = Icons.LoadAsset<Sprite>("sweepbarrage");
            def.baseMaxStock = 1;
            def.baseRechargeInterval = 7f;
            def.beginSkillCooldownOnSkillEnd = false;
            def.canceledFromSprinting = false;
            def.fullRestockOnAssign = false;
            def.interruptPriority = InterruptPriority.PrioritySkill;
            def.resetCooldownTimerOnUse = false;
            def.isCombatSkill = true;
            def.mustKeyPress = false;
            def.cancelSprintingOnActivation = true;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            LoadoutAPI.AddSkillDef(def);
            Array.Resize(ref SF.variants, SF.variants.Length + 1);
            UnlockableDef unlock = SweepUnlockDef;
            if (!ToggleAchievements.Value)
            {
                unlock = null;
            }
            SF.variants[SF.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = def,
                unlockableDef = unlock,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false)
            };
        }

        /// <summary>
        /// Spark Chaser runs the FirePlasmaOrb state with a single stock. Its 9 s cooldown starts
        /// at activation, and it follows the same append and unlock pattern as the other Add
        /// methods.
        /// </summary>
        public static void AddPlasmaOrb(SkillFamily SF)
        {
            LanguageAPI.Add("COMMANDO_SPECIAL_ALT2_NAME", "Spark Chaser");
            LanguageAPI.Add("COMMANDO_SPECIAL_ALT2_DESCRIPTION", $"Fires a slow, tracking orb that deals <style=cIsDamage>600% damage</style> and pierces through enemies. Also arcs to nearby targets for <style=cIsDamage>300% damage per second</style>.");
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.activationState = new SerializableEntityStateType(typeof(Skills.FirePlasmaOrb));
            def.skillNameToken = "COMMANDO_SPECIAL_ALT2_NAME";
            def.skillName = "COMMANDO_SPECIAL_ALT2_NAME";
            def.skillDescriptionToken = "COMMANDO_SPECIAL_ALT2_DESCRIPTION";
            def.activationStateMachineName = "Weapon";
            def.icon = Icons.LoadAsset<Sprite>("sparkchaser");
            def.baseMaxStock = 1;
            def.baseRechargeInterval = 9f;
            def.beginSkillCooldownOnSkillEnd = false;
            def.canceledFromSprinting = false;
            def.fullRestockOnAssign = false;
            def.interruptPriority = InterruptPriority.PrioritySkill;
            def.resetCooldownTimerOnUse = false;
            def.isCombatSkill = true;
            def.mustKeyPress = false;
            def.cancelSprintingOnActivation = true;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            LoadoutAPI.AddSkillDef(def);
            Array.Resize(ref SF.variants, SF.variants.Length + 1);
            UnlockableDef unlock = OrbUnlockDef;
            if (!ToggleAchievements.Value)
            {
                unlock = null;
            }
            SF.variants[SF.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = def,
                unlockableDef = unlock,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false)
            };
        }
    }
}
