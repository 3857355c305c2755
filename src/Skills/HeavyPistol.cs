/*
 * Fires a burst of pistol shots within one skill state. OnEnter divides the state's length and the
 * gap between shots by attack speed and fires what is due at once. FixedUpdate fires the rest as
 * their times come, alternating left and right muzzles, and returns to the main state once every
 * shot is out and the duration has passed. DamageCoefficient and ShotCount are virtual, so a
 * subclass can change damage and shot count while keeping this timing, recoil and authority-only
 * bullet.
 */
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using UnityEngine;
using static CalraTec.FMCBase;

namespace CalraTec.Skills
{
    /// <summary>
    /// The legacy Heavy Tap: two shots for 130% damage each with no falloff, the second a short
    /// moment after the first. The skill never spends its stock, so the state's length, divided by
    /// attack speed, is the fire rate.
    /// </summary>
    internal class HeavyPistol : BaseSkillState
    {
        public static float baseDuration = 0.5f;
        public static float baseShotDelay = 0.1f;
        public static float recoilAmplitude = 1.5f;
        public static float maxRange = 200f;
        public static string attackSoundString = "Play_bandit_M2_shot";

        private float duration;
        private float shotDelay;
        private int shotsFired;

        protected virtual float DamageCoefficient => 1.3f;
        protected virtual int ShotCount => 2;

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1 the state lasts 0.5 s with shots 0.1 s apart. At 2 it lasts 0.25 s
            // with shots 0.05 s apart, so the two shots still fall early in the state.
            duration = baseDuration / attackSpeedStat;
            shotDelay = baseShotDelay / attackSpeedStat;
            StartAimMode(GetAimRay(), 3f, false);
            // This fires the shot due at age 0 now, so the first bullet does not wait for a
            // physics step.
            FireShots();
        }

        /// <summary>
        /// Fires every shot that is due: one each shotDelay, alternating muzzles.
        /// </summary>
        private void FireShots()
        {
            // Shot k is due at k × shotDelay. With a ShotCount of 0, which HeavyPistol2 gives
            // below attack speed 0.5, nothing fires and the state only waits out its duration.
            while (shotsFired < ShotCount && fixedAge >= shotsFired * shotDelay)
            {
                if (shotsFired % 2 == 0)
                {
                    PlayAnimation("Gesture Additive, Left", "FirePistol, Left");
                    FireBullet("MuzzleLeft");
                }
                else
                {
                    PlayAnimation("Gesture Additive, Right", "FirePistol, Right");
                    FireBullet("MuzzleRight");
                }
                shotsFired++;
            }
        }

        private void FireBullet(string targetMuzzle)
        {
            Util.PlaySound(attackSoundString, gameObject);
            if (FirePistol2.muzzleEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, gameObject, targetMuzzle, false);
            }
            AddRecoil(-0.4f * recoilAmplitude, 0.8f * recoilAmplitude, -0.3f * recoilAmplitude, 0.3f * recoilAmplitude);
            if (isAuthority)
            {
                // The aim is read for each bullet, so a later shot follows the current aim.
                Ray aimRay = GetAimRay();
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = 0f,
                    damage = DamageCoefficient * damageStat,
                    tracerEffectPrefab = heavyTracer,
                    muzzleName = targetMuzzle,
                    isCrit = Util.CheckRoll(critStat, characterBody.master),
                    radius = 0.2f,
                    smartCollision = true,
                    falloffModel = BulletAttack.FalloffModel.None,
                    maxDistance = maxRange
                }.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FireShots();
            if (shotsFired >= ShotCount && fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
