/*
 * Charge-up state for the missile barrage. While the secondary button is held, it turns elapsed
 * time into whole charge steps and plays a rising charge sound each time a step is gained. It
 * swaps in crosshairOverride for the duration and restores the saved crosshair on exit. When the
 * button is released, the input bank is gone, or totalDuration passes, the authority hands off to
 * FireMissile with missileCount + 2 shots.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace CalraTec.Skills
{
    public class LoadMissile : BaseSkillState
    {
        private static readonly float baseMaxChargeTime = 1.5f;
        public static int maxCharges = 4;
        public static int maxMissileCount = 4;
        public static int minMissileCount = 1;
        public GameObject crosshairOverride;

        public float baseDuration = 1.8f; //Must be greater than maxChargeTime!
        private GameObject defaultCrosshair;
        private int charge;
        private int lastCharge;

        private float maxChargeTime;

        private float totalDuration;

        public override void OnEnter()
        {
            base.OnEnter();
            maxChargeTime = baseMaxChargeTime / attackSpeedStat;
            totalDuration = baseDuration / attackSpeedStat;
            // The current crosshair is saved before any override, so OnExit can put it back.
            defaultCrosshair = characterBody.crosshairPrefab;
            if ((bool)crosshairOverride) characterBody.crosshairPrefab = crosshairOverride;
            PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", totalDuration);
            PlayAnimation("Gesture, Override", "FireFMJ", "FireFMJ.playbackRate", totalDuration);
            StartAimMode(totalDuration + 2f, false);
        }

        public override void OnExit()
        {
            if ((bool)characterBody) characterBody.crosshairPrefab = defaultCrosshair;
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Remembering the previous step lets the sound play only on the tick when the step
            // goes up.
            lastCharge = charge;

            // At attack speed 1, fixedAge 0.8 gives 0.8 / 1.5 × 4 = 2.13, which truncates to step
            // 2. The result is capped at 4 once 1.5s has passed.
            charge = Mathf.Min((int)(fixedAge / maxChargeTime * maxCharges), maxCharges);

            var pct = charge / (float)maxCharges;
            // Step 2 gives pct 0.5 and Lerp(1, 4, 0.5) = 2.5, which floors to 2 missiles. Step 0
            // gives 1 missile and step 4 gives 4.
            var missileCount = Mathf.FloorToInt(Mathf.Lerp(minMissileCount, maxMissileCount, pct));

            if (lastCharge < charge)
            {
                Util.PlaySound(EntityStates.Engi.EngiWeapon.ChargeGrenades.chargeStockSoundString,
                    gameObject, "engiM1_chargePercent",
                    100 * ((missileCount - 1) / (float)maxMissileCount)
                );
            }

            if (isAuthority && (fixedAge >= totalDuration || !inputBank || !inputBank.skill2.down))
            {
                var fireMissileState = new FireMissile();
                // An instant tap still fires 1 + 2 = 3 shots, and full charge fires 6.
                fireMissileState.remainingShots = missileCount + 2;
                fireMissileState.firstMissile = true;
                outer.SetNextState(fireMissileState);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }
    }
}
