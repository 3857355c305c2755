/*
 * A Commando charge state. On entry it saves the body's crosshair and may swap it. Charge builds
 * over baseMaxChargeTime divided by attack speed. On the authority, the state fires after the key
 * is released once minChargeTime has passed, or at totalDuration. It then scales the FMJ prefab
 * and its ghost by 1 plus the charge fraction and passes that fraction to FireFMJ2. OnExit
 * restores the saved crosshair.
 */
using UnityEngine;
using RoR2;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using static RoR2.BulletAttack;
using UnityEngine.Networking;
using static CalraTec.FMCBase;
using EntityStates.Commando;
using RoR2.Orbs;
using RoR2.Skills;

namespace CalraTec.Skills
{
    public class ChargeFMJ2 : BaseSkillState
    {
        /// <summary>
        /// At attack speed 1 the state fires at 1.8 seconds even while the key is held. At attack
        /// speed 2 it fires at 0.9 seconds.
        /// </summary>
        public float baseDuration = 1.8f;

        private static readonly float baseMaxChargeTime = 1.4f;
        private static readonly float minChargeTime = 0.1f;
        
        /// <summary>
        /// This is baseMaxChargeTime divided by attack speed, so the fraction reaches 1 sooner at
        /// higher attack speed.
        /// </summary>
        private float maxChargeTime;

        public GameObject roundProjectile = Resources.Load<GameObject>("prefabs/projectiles/FMJ");
        public GameObject roundGhost = Resources.Load<GameObject>("prefabs/projectileghosts/FMJGhost");
        public GameObject crosshairOverride;

        private GameObject defaultCrosshair;
        private float totalDuration;

        public override void OnEnter()
        {
            base.OnEnter();
            this.maxChargeTime = ChargeFMJ2.baseMaxChargeTime / this.attackSpeedStat;
            this.totalDuration = this.baseDuration / this.attackSpeedStat;
            this.defaultCrosshair = base.characterBody.crosshairPrefab;
            if (this.crosshairOverride)
            {
                base.characterBody.crosshairPrefab = this.crosshairOverride;
            }
        }
        public override void OnExit()
        {
            if (this.characterBody)
            {
                this.characterBody.crosshairPrefab = this.defaultCrosshair;
            }
            base.OnExit();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // At attack speed 1, releasing at 0.7 seconds gives a fraction of 0.5. Holding past
            // 1.4 seconds clamps the fraction to 1.
            float chargeFraction = Mathf.Clamp01(base.fixedAge / this.maxChargeTime);
            // A release before 0.1 seconds is ignored until that time has passed. Non-authority
            // instances never fire from here.
            if (base.isAuthority && (base.fixedAge >= totalDuration || (!IsKeyDownAuthority() && base.fixedAge >= minChargeTime)))
            {
                // The scale is 1 plus the fraction on every axis, so 1.5 at half charge and 2 at
                // full charge.
                Vector3 roundScale = new Vector3(chargeFraction + 1f, chargeFraction + 1f, chargeFraction + 1f);
                Debug.Log("Vector set.");
                roundProjectile.transform.localScale = roundScale;
                Debug.Log("Round projectile modified.");
                roundGhost.transform.localScale = roundScale;
                Debug.Log("Round ghost modified.");
                FireFMJ2 nextState = new FireFMJ2();
                nextState.chargeModifier = chargeFraction;
                this.outer.SetNextState(nextState);
            }
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // A Pain minimum means interrupts ranked above Pain can end the charge before it
            // fires.
            return InterruptPriority.Pain;
        }
    }
}
