/*
 * Fires a single plasma orb as it enters and plays the FireFMJ gesture over a duration scaled by
 * attack speed. It also kicks the camera with recoil and holds the aim pose. The authority returns
 * to the main state once fixedAge reaches that duration.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace CalraTec.Skills
{
    internal class FirePlasmaOrb : BaseState
    {
        private static readonly float baseDuration = 0.5f;

        private static string attackSoundString = "Play_Commando_R_Chaser";

        private readonly float damageCoefficient = 6f;

        public float recoilAmplitude = 1f;
        private readonly float force = 50f;
        private float stopwatch;
        private float totalDuration;

        /// <summary>
        /// A static initializer reads FMCBase.PlasmaOrbPF once, when the class is first
        /// initialized.
        /// </summary>
        private static GameObject plasmaOrb = FMCBase.PlasmaOrbPF;

        public override void OnEnter()
        {
            base.OnEnter();
            stopwatch = 0f;
            // Attack speed 2 gives 0.5 / 2 = 0.25s for both the animation and the state's
            // lifetime.
            totalDuration = baseDuration / attackSpeedStat;
            if ((bool)characterBody) characterBody.SetAimTimer(2f);
            PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", totalDuration);
            PlayAnimation("Gesture, Override", "FireFMJ", "FireFMJ.playbackRate", totalDuration);
            Fire();
            // Each recoil bound scales with recoilAmplitude, so the default of 1 gives −2, −3, −1
            // and 1.
            AddRecoil(-2f * recoilAmplitude, -3f * recoilAmplitude, -1f * recoilAmplitude, 1f * recoilAmplitude);
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= totalDuration && isAuthority) outer.SetNextStateToMain();
        }

        private void Fire()
        {
            // Only the authoritative instance plays the firing sound and spawns the projectile,
            // whose damage is damageStat × 6.
            if (isAuthority)
            {
                var aimRay = GetAimRay();
                Util.PlaySound(attackSoundString, gameObject);
                ProjectileManager.instance.FireProjectile(plasmaOrb,
                    aimRay.origin, //position
                    Util.QuaternionSafeLookRotation(aimRay.direction), //rotation
                    gameObject, //owner
                    damageStat * damageCoefficient, //damage
                    force, //force
                    Util.CheckRoll(critStat, characterBody.master), //crit
                    DamageColorIndex.Default //damage color
                );
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
