using EntityStates;
using RoR2;
using UnityEngine;
using static CalraTec.FMCBase;

namespace CalraTec.Skills
{
    /// <summary>
    /// The reworked Tactical Slide. On the ground it slides along the move input, or the facing,
    /// with rollBuff while sliding when Tactical Slide Armor? is on. In the air it is a second
    /// jump at 1.2x jump power. It runs on the utility skill's own machine, so the Weapon machine
    /// keeps firing.
    /// </summary>
    internal class SlideState2 : BaseState
    {
        public static float slideDuration = 0.8f;
        public static float jumpDuration = 0.4f;
        public static float slideSpeedCoefficient = 2f;
        public static float jumpCoefficient = 1.2f;
        public static string soundString = "Play_commando_shift";

        private Vector3 slideDirection;
        private bool sliding;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound(soundString, gameObject);
            sliding = isGrounded;
            if (sliding)
            {
                PlayAnimation("Body", "SlideForward", "SlideForward.playbackRate", slideDuration);
                slideDirection = (inputBank.moveVector == Vector3.zero ? characterDirection.forward : inputBank.moveVector).normalized;
                if (FixSlide.Value)
                {
                    characterBody.AddBuff(rollBuff);
                }
            }
            else
            {
                PlayAnimation("Body", "Jump");
                characterMotor.velocity.y = characterBody.jumpPower * jumpCoefficient;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (sliding)
            {
                characterMotor.rootMotion += slideDirection * slideSpeedCoefficient * moveSpeedStat * Time.fixedDeltaTime;
            }
            if (fixedAge >= (sliding ? slideDuration : jumpDuration) && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (sliding && FixSlide.Value)
            {
                characterBody.RemoveBuff(rollBuff);
            }
            base.OnExit();
        }
    }
}
