/*
 * Fires the FireFMJ shot with its damage coefficient and force raised by chargeModifier on entry,
 * then puts both values back on exit.
 */
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using UnityEngine;
using EntityStates;

namespace CalraTec.Skills
{
    internal class FireFMJ2 : FireFMJ //Fully Charged Shot
    {
        public float chargeModifier;
        public float oldDamage;
        public float oldForce;
        public override void OnEnter()
        {
            base.OnEnter();
            oldDamage = damageCoefficient;
            // chargeModifier 0.5 adds 1.5 to the coefficient here and multiplies force by 0.5 × 3
            // + 1 = 2.5 below.
            damageCoefficient += chargeModifier * 3f;
            oldForce = force;
            force *= (chargeModifier * 3f) + 1f;
        }

        public override void OnExit()
        {
            damageCoefficient = oldDamage;
            force = oldForce;
            base.OnExit();
        }
    }
}
