/*
 * Compares a Commando with the default passive against one that has "FMC_PASSIVE_ADRENALINE"
 * chosen. It relies on GameTest having loaded the plugin with "Toggle Passive = true". One test
 * raises both bodies to the same level and compares their stats. The other sets health to fixed
 * fractions of max and lets physics steps pass so the body can react.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace CalraTec.Tests
{
    /// <summary>The passive slot: Military Training (Collector) and Second Wind.</summary>
    public class PassiveTests : GameTest
    {
        [Fact]
        public void MilitaryTrainingRaisesLevelStats()
        {
            var collector = World.Commando(World.Origin);
            // The second body is offset 50 units along x so the two bodies don't spawn in the same
            // spot.
            var secondWind = World.Commando(World.Origin + new Vector3(50, 0, 0), "FMC_PASSIVE_ADRENALINE");
            foreach (var body in new[] { collector, secondWind })
            {
                // Level 3 rather than 1 lets per-level growth differ between the two passives.
                // RecalculateStats must follow, or the stat fields keep their old values.
                body.level = 3f;
                body.RecalculateStats();
            }
            Assert.True(collector.regen > secondWind.regen);
            Assert.True(collector.moveSpeed > secondWind.moveSpeed);
            Assert.True(collector.attackSpeed > secondWind.attackSpeed);
            Assert.True(collector.crit > secondWind.crit);
            Assert.True(collector.armor > secondWind.armor);
        }

        [Fact]
        public void SecondWindSpeedsUpBelowHalfHealthAndDoublesBelowAQuarter()
        {
            var body = World.Commando(World.Origin, "FMC_PASSIVE_ADRENALINE");
            var model = body.GetComponentsInChildren<CharacterModel>().Single();
            body.healthComponent.health = body.maxHealth * 0.4f;
            // Two 0.01 s physics steps give the body time to notice its new health before the buff
            // is checked.
            World.Run(2 * World.Step);
            Assert.True(body.HasBuff(FMCBase.adrenaline));
            // At 40% health the body gets the 1.1 multiplier: 7 base move speed becomes 7.7, and
            // attack speed becomes 1.1.
            Assert.Equal((7f * 1.1f, 1.1f), (body.moveSpeed, body.attackSpeed));
            Assert.NotNull(model.GetComponent<TemporaryOverlay>());

            body.healthComponent.health = body.maxHealth;
            World.Run(2 * World.Step);
            Assert.False(body.HasBuff(FMCBase.adrenaline));
            Assert.Equal((7f, 1f), (body.moveSpeed, body.attackSpeed));
            Assert.Null(model.GetComponent<TemporaryOverlay>());

            // At 20%, below a quarter, the multiplier becomes 1.2, so move speed is 8.4 and attack
            // speed is 1.2.
            body.healthComponent.health = body.maxHealth * 0.2f;
            World.Run(2 * World.Step);
            Assert.Equal((7f * 1.2f, 1.2f), (body.moveSpeed, body.attackSpeed));
        }
    }
}
