using EntityStates;
using RoR2;
using UnityEngine;
using static CalraTec.FMCBase;

namespace CalraTec.Skills
{
    /// <summary>
    /// The reworked Tactical Dive: a short, quick roll along the move input, or the facing when
    /// there is none. For its duration the body has rollBuff's armor, or invincibility when
    /// Tactical Dive Invincibility? is set, and as it starts it stuns adjacent enemies.
    /// </summary>
    internal class DodgeState2 : BaseState
    {
        public static float duration = 0.3f;
        public static float initialSpeedCoefficient = 6f;
        public static float finalSpeedCoefficient = 2.5f;
        public static float stunRadius = 2f;
        public static string dodgeSoundString = "Play_commando_shift";

        private Vector3 forwardDirection;

        private BuffDef DiveBuff => RollInvincibility.Value ? RoR2Content.Buffs.HiddenInvincibility : rollBuff;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound(dodgeSoundString, gameObject);
            PlayAnimation("Body", "DodgeForward", "Dodge.playbackRate", duration);
            forwardDirection = (inputBank.moveVector == Vector3.zero ? characterDirection.forward : inputBank.moveVector).normalized;
            characterBody.AddBuff(DiveBuff);
            if (SkillEdits.RollStun.Value && isAuthority)
            {
                // The stun deals no damage and cannot proc, as the KEYWORD_ROLL text says.
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = teamComponent.teamIndex,
                    position = transform.position,
                    radius = stunRadius,
                    baseDamage = 0f,
                    baseForce = 0f,
                    procCoefficient = 0f,
                    damageType = DamageType.Stun1s,
                    falloffModel = BlastAttack.FalloffModel.None
                }.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float speed = Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, fixedAge / duration) * moveSpeedStat;
            characterMotor.rootMotion += forwardDirection * speed * Time.fixedDeltaTime;
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            characterBody.RemoveBuff(DiveBuff);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Frozen;
        }
    }
}
