/*
 * Fires a burst of single pistol shots, each turned toward a randomly chosen living enemy within
 * 40 units of the aim origin and 45 degrees of the aim. OnEnter shortens the state and adds shots
 * with attack speed, then fires the shot that is due at once. FixedUpdate fires the rest as their
 * times come and ends the state once all are out and the duration has passed. Effects play on
 * every copy of the state, but only the authority spawns the bullet.
 */
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static CalraTec.FMCBase;

namespace CalraTec.Skills
{
    /// <summary>
    /// Sweep Barrage: at least 4 shots of 325% damage, more with attack speed, spread over the
    /// state's duration. Each shot seeks an enemy picked at random among those within range in
    /// front of Commando, or flies straight ahead when there is none.
    /// </summary>
    internal class FireMGSweepBarrage : BaseSkillState
    {
        public static float baseDuration = 1f;
        public static int baseShotCount = 4;
        public static float damageCoefficient = 3.25f;
        public static float maxRange = 40f;
        public static float maxAngle = 45f;
        public static string attackSoundString = "Play_commando_R";

        private float duration;
        private float shotInterval;
        private int shotCount;
        private int shotsFired;

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1 this gives 1 s and max(4, 4) = 4 shots. At 2 it gives 0.5 s and
            // max(4, 8) = 8 shots. At 0.5 it gives 2 s but still 4 shots, because baseShotCount is
            // a floor.
            duration = baseDuration / attackSpeedStat;
            shotCount = Mathf.Max(baseShotCount, Mathf.FloorToInt(baseShotCount * attackSpeedStat));
            // Shot k is due at k × shotInterval, so the last shot leaves one interval before the
            // end; at attack speed 1 the shots go at 0, 0.25, 0.5 and 0.75 s.
            shotInterval = duration / shotCount;
            StartAimMode(duration + 1f, false);
            FireShots();
        }

        private void FireShots()
        {
            // At high attack speed a physics step can be longer than shotInterval, so the loop
            // fires every shot already due rather than one per step.
            while (shotsFired < shotCount && fixedAge >= shotsFired * shotInterval)
            {
                FireShot();
            }
        }

        private void FireShot()
        {
            shotsFired++;
            Ray aimRay = GetAimRay();
            Vector3 direction = aimRay.direction;
            // Enemies within range and inside the cone around the aim.
            List<CharacterBody> targets = CharacterBody.readOnlyInstancesList.Where(body =>
                body.teamComponent.teamIndex != teamComponent.teamIndex && body.healthComponent.alive
                && Vector3.Distance(body.transform.position, aimRay.origin) <= maxRange
                && Vector3.Angle(aimRay.direction, body.transform.position - aimRay.origin) <= maxAngle).ToList();
            if (targets.Count > 0)
            {
                // Random.Range with integers excludes its upper bound, so the index is always
                // valid. Each shot picks again, so one enemy can take several shots.
                direction = (targets[Random.Range(0, targets.Count)].transform.position - aimRay.origin).normalized;
            }
            PlayAnimation("Gesture Additive, Right", "FirePistol, Right");
            Util.PlaySound(attackSoundString, gameObject);
            if (FirePistol2.muzzleEffectPrefab)
            {
                EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, gameObject, "MuzzleRight", false);
            }
            if (isAuthority)
            {
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = direction,
                    damage = damageCoefficient * damageStat,
                    tracerEffectPrefab = sweepTracer,
                    muzzleName = "MuzzleRight",
                    isCrit = Util.CheckRoll(critStat, characterBody.master),
                    radius = 0.2f,
                    falloffModel = BulletAttack.FalloffModel.None,
                    maxDistance = maxRange
                }.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FireShots();
            if (shotsFired >= shotCount && fixedAge >= duration && isAuthority)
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
