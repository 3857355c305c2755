/*
 * A Commando pistol state that fires from alternating muzzles by step index. The authority fires a
 * hitscan plasma bullet. When the aim ray hits world or default-layer geometry within 50 units,
 * the server also launches a lightning orb from the hit point. The duration is baseDuration
 * divided by attack speed. After it ends, the authority moves to ReloadPistols if the skill slot
 * has no stock left, or to the main state otherwise.
 */
using UnityEngine;
using RoR2;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using static RoR2.BulletAttack;
using UnityEngine.Networking;
using static CalraTec.FMCBase;
using CalraTec.Tools;
using RoR2.Skills;
using System.Collections.Generic;
using RoR2.Orbs;

namespace CalraTec.Skills
{
    internal class BeamPistol : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Set in OnEnter. FixedUpdate waits until fixedAge reaches it.
        /// </summary>
        public float duration;
        public static float baseDuration = 0.25f;
        private Ray aimRay;
        public static float maxRange = 30f;

        private readonly EffectData beamColor = new EffectData
        {
            color = Color.cyan
        };

        /// <summary>
        /// The step index. If SetStep is never called, the default 2 is even and fires from the
        /// left pistol.
        /// </summary>
        public int pistol = 2;

        public static float bulletDamageCoefficient = 1.5f;
        public static float orbDamageCoefficient = 0.25f;
        public GameObject hitEffectPrefab = Resources.Load<GameObject>("prefabs/effects/impacteffects/LightningFlash");
        public static string attackSoundString = "Play_Commando_m1_plasma";

        /// <summary>
        /// The stepped skill def passes its current step here. Even steps fire left and odd steps
        /// fire right.
        /// </summary>
        void SteppedSkillDef.IStepSetter.SetStep(int i)
        {
            pistol = i;
        }
        public override void OnEnter()
        {
            base.OnEnter();
            // For example, 0.25 at attack speed 1.25 gives 0.2 seconds.
            duration = BeamPistol.baseDuration / this.attackSpeedStat;
            aimRay = GetAimRay();
            StartAimMode(aimRay, 3f, false);
            if (pistol % 2 == 0)
            {
                PlayAnimation("Gesture Additive, Left", "FirePistol, Left");
                FireBullet("MuzzleLeft");
            }
            else
            {
                PlayAnimation("Gesture Additive, Right", "FirePistol, Right");
                FireBullet("MuzzleRight");
            }
        }

        public void FireBullet(string targetMuzzle)
        {
            Util.PlaySound(attackSoundString, base.gameObject);
            if (FirePistol2.muzzleEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, gameObject, targetMuzzle, false);
            }
            // The recoil amounts are fixed fractions of HeavyPistol's amplitude.
            AddRecoil(-0.4f * HeavyPistol.recoilAmplitude, 0.8f * HeavyPistol.recoilAmplitude, -0.3f * HeavyPistol.recoilAmplitude, 0.3f * HeavyPistol.recoilAmplitude);
            bool isCrit = Util.CheckRoll(this.critStat, base.characterBody.master);
            // The server runs this state for every player's body, a client's too, so it adds the
            // orbs; the authority fires the bullet.
            if (base.isAuthority || NetworkServer.active)
            {
                // The raycast tests only the world and default layer masks, out to 50 units. If it
                // finds nothing, no orb is considered, but the authority still fires the bullet.
                if (Physics.Raycast(aimRay, out RaycastHit raycastHit, 50f, LayerIndex.world.mask | LayerIndex.defaultLayer.mask))
                {
                    CharacterBody chara = gameObject.GetComponent<CharacterBody>();
                    LightningOrb lightningOrb = new LightningOrb
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        damageValue = BeamPistol.orbDamageCoefficient * damageStat,
                        procCoefficient = 0.2f,
                        origin = raycastHit.point,
                        teamIndex = chara.teamComponent.teamIndex,
                        isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                        lightningType = LightningOrb.LightningType.Ukulele,
                        bouncesRemaining = 1,
                        targetsToFindPerBounce = 3,
                        speed = 120f,
                        range = 11f
                    };
                    // Seeding the list with the shooter's own health component keeps target
                    // picking from choosing the shooter.
                    lightningOrb.bouncedObjects = new List<HealthComponent>();
                    if (base.characterBody && base.characterBody.healthComponent)
                    {
                        lightningOrb.bouncedObjects.Add(base.characterBody.healthComponent);
                    }
                    // Orbs are only added on the server. A client's instance fires only the bullet.
                    if (NetworkServer.active)
                    {
                        // The search starts at the hit point. If no target is found, no orb is
                        // created.
                        HurtBox hurtBox = lightningOrb.PickNextTarget(raycastHit.point);
                        if (hurtBox)
                        {
                            lightningOrb.target = hurtBox;
                            OrbManager.instance.AddOrb(lightningOrb);
                        }
                    }
                }
                // The bullet is 0.8 units thick, has no falloff and stops at maxRange. Its damage
                // is 1.5 × damageStat, so 18 at a damage stat of 12.
                if (base.isAuthority)
                    new BulletAttack
                    {
                        owner = base.gameObject,
                        weapon = base.gameObject,
                        origin = aimRay.origin,
                        aimVector = aimRay.direction,
                        minSpread = 0f,
                        maxSpread = 0f,
                        damage = BeamPistol.bulletDamageCoefficient * damageStat,
                        tracerEffectPrefab = plasmaTracer,
                        muzzleName = targetMuzzle,
                        hitEffectPrefab = hitEffectPrefab,
                        isCrit = isCrit,
                        radius = 0.8f,
                        smartCollision = true,
                        falloffModel = FalloffModel.None,
                        maxDistance = maxRange
                    }.Fire();
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority leaves the state. Other instances wait for the networked
            // transition.
            if (base.fixedAge < this.duration || !base.isAuthority)
            {
                return;
            }
            // Reading stock here sends an emptied slot straight into the reload state.
            if (base.activatorSkillSlot.stock <= 0)
            {
                this.outer.SetNextState(new ReloadPistols());
                return;
            }
            this.outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
