// Stand-in for the game's entity states (EntityStates): the state base classes that skills run,
// and the Commando's own states that the plugin hooks or extends. FirePistol2, FireFMJ,
// FireShotgunBlast and FireBarrage fire as the hooks expect; the rest are names that return to
// the main state.
using System;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        internal EntityState Instantiate() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => outer.commonComponents.characterBody;
        protected HealthComponent healthComponent => characterBody.healthComponent;
        protected InputBankTest inputBank => characterBody.inputBank;
        protected CharacterMotor characterMotor => characterBody.characterMotor;
        protected CharacterDirection characterDirection => characterBody.characterDirection;
        protected SkillLocator skillLocator => characterBody.skillLocator;
        protected TeamComponent teamComponent => characterBody.teamComponent;
        /// <summary>
        /// This is always true in this stub; in the game it holds only where this client or server
        /// has authority over the body.
        /// </summary>
        protected bool isAuthority => true;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        /// <summary>
        /// Both overloads do nothing here, whereas the game plays the named animation state on the
        /// model's animator layer.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName) { }
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) { }
        /// <summary>
        /// This always returns null here, whereas the game returns the character model's Animator.
        /// </summary>
        protected Animator GetModelAnimator() => null;
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            attackSpeedStat = characterBody.attackSpeed;
            damageStat = characterBody.damage;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }

        protected Ray GetAimRay() => new Ray(inputBank.aimOrigin, inputBank.aimDirection);
        /// <summary>
        /// StartAimMode and AddRecoil have empty bodies here. In the game, the first turns the
        /// character toward its aim for the given time and the second kicks the camera.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false) { }
        protected void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false) { }
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;

        protected bool IsKeyDownAuthority()
        {
            var slots = skillLocator;
            if (activatorSkillSlot == slots.primary) return inputBank.skill1.down;
            if (activatorSkillSlot == slots.secondary) return inputBank.skill2.down;
            if (activatorSkillSlot == slots.utility) return inputBank.skill3.down;
            return inputBank.skill4.down;
        }
    }

    public class Idle : EntityState { }
    public class GenericCharacterMain : BaseState { }

    /// <summary>A game state kept only as a name: it returns to the main state on its first step.</summary>
    public class NamedState : BaseSkillState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            outer.SetNextStateToMain();
        }
    }
}

namespace EntityStates.Commando
{
    public class DodgeState : NamedState { }

    public class SlideState : NamedState
    {
        public override void OnEnter()
        {
            IL.EntityStates.Commando.SlideState.Call(this);
            base.OnEnter();
        }
    }
}

namespace EntityStates.Engi.EngiWeapon
{
    public class ChargeGrenades : NamedState
    {
        public static string chargeStockSoundString = "Play_engi_M1_chargeStock";
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class ReloadPistols : NamedState { }
    public class ThrowGrenade : NamedState { }

    public class FireRocket : NamedState
    {
        public static GameObject effectPrefab;
    }

    public class FirePistol2 : BaseSkillState
    {
        public static float baseDuration = 0.25f, spreadBloomValue = 0.3f, damageCoefficient = 1f;
        public static GameObject muzzleEffectPrefab;
        private float duration;

        public override void OnEnter() => On.EntityStates.Commando.CommandoWeapon.FirePistol2.Call(this, self => self.Enter());

        private void Enter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            var aimRay = GetAimRay();
            new BulletAttack
            {
                owner = gameObject, weapon = gameObject, origin = aimRay.origin, aimVector = aimRay.direction, minSpread = 0.5f, maxSpread = 1f,
                damage = damageCoefficient * damageStat, falloffModel = BulletAttack.FalloffModel.DefaultBullet, maxDistance = 100f,
                isCrit = Util.CheckRoll(critStat, characterBody.master),
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
    }

    public class FireFMJ : BaseSkillState
    {
        public float damageCoefficient = 3f, force = 2000f, baseDuration = 0.5f;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            var aimRay = GetAimRay();
            ProjectileManager.instance.FireProjectile(Resources.Load<GameObject>("prefabs/projectiles/fmjramping"), aimRay.origin,
                Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, damageStat * damageCoefficient, force, Util.CheckRoll(critStat, characterBody.master));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
    }

    public class FireShotgunBlast : BaseSkillState
    {
        public float damageCoefficient = 1.2f, force = 200f, baseDuration = 0.5f, secondBlastDelay = 0.2f;
        public static uint bulletCount = 4;
        private bool secondBlastFired;

        public override void OnEnter() => On.EntityStates.Commando.CommandoWeapon.FireShotgunBlast.Call(this, self => self.Enter());

        private void Enter()
        {
            base.OnEnter();
            Blast();
        }

        private void Blast()
        {
            var aimRay = GetAimRay();
            new BulletAttack
            {
                owner = gameObject, weapon = gameObject, origin = aimRay.origin, aimVector = aimRay.direction, bulletCount = bulletCount,
                damage = damageCoefficient * damageStat, force = force, falloffModel = BulletAttack.FalloffModel.Buckshot, maxDistance = 25f,
                isCrit = Util.CheckRoll(critStat, characterBody.master),
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!secondBlastFired && fixedAge >= secondBlastDelay / attackSpeedStat)
            {
                secondBlastFired = true;
                Blast();
            }
            if (fixedAge >= baseDuration / attackSpeedStat) outer.SetNextStateToMain();
        }
    }

    public class FireBarrage : BaseSkillState
    {
        public static int baseBulletCount = 6;
        public static float baseDurationBetweenShots = 0.12f, damageCoefficient = 1f, spreadBloomValue = 0.2f, maxSpread = 1f, minSpread;
        public int bulletCount;
        private int totalBulletsToFire;
        private float durationBetweenShots;

        public override void OnEnter() => On.EntityStates.Commando.CommandoWeapon.FireBarrage.CallOnEnter(this, self => self.Enter());
        public override void OnExit() => On.EntityStates.Commando.CommandoWeapon.FireBarrage.CallOnExit(this, self => self.Exit());

        private void Enter()
        {
            base.OnEnter();
            totalBulletsToFire = (int)(baseBulletCount * attackSpeedStat);
            durationBetweenShots = baseDurationBetweenShots / attackSpeedStat;
            FireBullet();
        }

        private void Exit() => base.OnExit();

        private void FireBullet()
        {
            var aimRay = GetAimRay();
            bulletCount++;
            new BulletAttack
            {
                owner = gameObject, weapon = gameObject, origin = aimRay.origin, aimVector = aimRay.direction, minSpread = minSpread, maxSpread = maxSpread,
                damage = damageCoefficient * damageStat, damageType = DamageType.Stun1s, falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                isCrit = Util.CheckRoll(critStat, characterBody.master),
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            while (bulletCount < totalBulletsToFire && fixedAge >= bulletCount * durationBetweenShots - 1e-4f) FireBullet();
            if (bulletCount >= totalBulletsToFire && fixedAge >= totalBulletsToFire * durationBetweenShots) outer.SetNextStateToMain();
        }
    }
}
