using EntityStates;
using RoR2;
using UnityEngine;

namespace CalraTec.Skills
{
    /// <summary>
    /// Mini Flamethrower: a short-range stream of flame ticks over a fixed duration. At attack
    /// speed 1 the ticks add up to 720% damage; higher attack speed fits more ticks in, so the
    /// total grows with it. Each tick carries BonusToLowHealth, which FMCBase turns into the
    /// scorch debuff on a Commando's hit. While airborne, the stream pushes Commando back.
    /// </summary>
    internal class FireFlareRound : BaseSkillState
    {
        public static float duration = 1.2f;
        public static int baseTickCount = 12;
        public static float totalDamageCoefficient = 7.2f;
        public static float maxRange = 20f;
        public static float pushAcceleration = 30f;
        public static string attackSoundString = "Play_mage_R_start";

        private int tickCount;
        private int ticksFired;
        private float tickInterval;

        public override void OnEnter()
        {
            base.OnEnter();
            tickCount = Mathf.Max(1, Mathf.FloorToInt(baseTickCount * attackSpeedStat));
            tickInterval = duration / tickCount;
            StartAimMode(duration + 1f, false);
            PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", duration);
            Util.PlaySound(attackSoundString, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Ray aimRay = GetAimRay();
            if (!isGrounded)
            {
                characterMotor.velocity -= aimRay.direction * pushAcceleration * Time.fixedDeltaTime;
            }
            while (ticksFired < tickCount && fixedAge >= ticksFired * tickInterval)
            {
                FireTick(aimRay);
            }
            if (ticksFired >= tickCount && fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        private void FireTick(Ray aimRay)
        {
            ticksFired++;
            if (isAuthority)
            {
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    damage = totalDamageCoefficient / baseTickCount * damageStat,
                    damageType = DamageType.BonusToLowHealth,
                    procCoefficient = 0.5f,
                    isCrit = Util.CheckRoll(critStat, characterBody.master),
                    radius = 1.5f,
                    falloffModel = BulletAttack.FalloffModel.None,
                    maxDistance = maxRange
                }.Fire();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
