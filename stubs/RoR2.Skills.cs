// Stand-in for the game's skill data (RoR2.Skills): skill definitions and the families of
// variants that a skill slot chooses from.
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName, skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens;
        public Sprite icon;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval = 1f;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign = true, resetCooldownTimerOnUse,
            isCombatSkill = true, mustKeyPress, cancelSprintingOnActivation = true;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
    }

    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
    }
}
