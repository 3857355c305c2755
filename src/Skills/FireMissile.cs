/*
 * Fires one micro-missile per state instance and chains these instances into a barrage. Each
 * instance launches its missile in OnEnter and then waits out a duration scaled by attack speed.
 * After that it lowers remainingShots and either returns to the main state or enters a fresh
 * FireMissile carrying the lowered count. firstMissile is false on the chained instances, so the
 * barrage gesture plays once across all shots. Only the authority spawns projectiles and picks the
 * next state, while sound and muzzle flash run on every instance.
 */
using EntityStates.Commando.CommandoWeapon;
using RoR2.Projectile;
using RoR2;
using UnityEngine;
using EntityStates;

namespace CalraTec.Skills
{
    public class FireMissile : BaseSkillState
    {
        public static float baseDuration = 0.16f;
        public static float damageCoefficient = 1.8f;
        public static float force = 80f;
        /// <summary>
        /// A static initializer reads FMCBase.MicroMissile once, when the class is first
        /// initialized, and keeps that value afterwards.
        /// </summary>
        public static GameObject MicroMissile = FMCBase.MicroMissile;
        public static string attackSoundString = "Play_wBarrage";

        public float charge;

        private float duration;
        public int remainingShots = 3;

        public bool firstMissile = true;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            if(firstMissile)
                PlayAnimation(duration * remainingShots);
            Ray aimRay = GetAimRay();
            StartAimMode(aimRay, 2f, false);
            string muzzleName = "MuzzleRight";
            if (FMCBase.MicroRevert.Value)
                attackSoundString = "Play_Commando_m2_oldmissile";
            Util.PlaySound(attackSoundString, gameObject);

            if (FireRocket.effectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(FireRocket.effectPrefab, gameObject, muzzleName, false);
            }
            if (isAuthority)
            {
                
                ProjectileManager.instance.FireProjectile(MicroMissile, 
                    aimRay.origin, //position
                    Util.QuaternionSafeLookRotation(aimRay.direction), //rotation
                    gameObject, //owner
                    damageStat * damageCoefficient, //damage
                    force,// force
                    Util.CheckRoll(critStat, base.characterBody.master), //crit
                    DamageColorIndex.Default// damage color
                    );
            }
        }
        protected virtual void PlayAnimation(float duration)
        {
            if ((bool)GetModelAnimator())
            {
                base.PlayAnimation("Gesture, Additive", "FireBarrage", "FireBarrage.playbackRate", duration);
                base.PlayAnimation("Gesture, Override", "FireBarrage", "FireBarrage.playbackRate", duration);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // A count of N yields N missiles. With 3, the instances fire and decrement 3→2, 2→1
            // and 1→0, and the last one returns to main.
            if (fixedAge >= duration && isAuthority)
            {
                remainingShots--;
                if (remainingShots == 0)
                {
                    outer.SetNextStateToMain();
                }
                else
                {
                    // A new instance is needed because OnEnter is where the missile is fired, and
                    // the count and the no-animation flag are handed to it.
                    FireMissile m = new FireMissile();
                    m.remainingShots = remainingShots;
                    m.firstMissile = false;
                    outer.SetNextState(m);
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }
    }
}
