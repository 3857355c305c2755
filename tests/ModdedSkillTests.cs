/*
 * Checks the numbers behind the skill variants the plugin adds to the Commando. Each test spawns a
 * Commando with a variant's name token and places enemies. It then fires the skill through
 * ExecuteIfReady and advances game time with World.Run. Results come from World.Lost (damage an
 * enemy lost), Spawned (projectiles a body owns) or World.Bullets (the bullets fired). The 12 in
 * each expected value is the damage that the skill's percentage multiplies, so 1.7f * 12f stands
 * for 170 percent.
 */
using System.Linq;
using CalraTec.Skills;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace CalraTec.Tests
{
    /// <summary>The skill variants that the plugin adds.</summary>
    public class ModdedSkillTests : GameTest
    {
        /// <summary>
        /// FindObjectsOfType scans every live component, so projectiles are filtered by owner to
        /// leave out those of other bodies in the same test.
        /// </summary>
        private static ProjectileController[] Spawned(CharacterBody owner) =>
            Object.FindObjectsOfType<ProjectileController>().Where(p => p.owner == owner.gameObject).ToArray();

        [Fact]
        public void HeavyTapShootsTwiceAt170PercentFromSixStocksRefilledTogether()
        {
            var commando = World.Commando(World.Origin, "COMMANDO_PRIMARY_ALT1_NAME");
            var enemy = World.Enemy(World.Origin + new Vector3(0, 0, 20));
            var tap = commando.skillLocator.primary;
            var weapon = EntityStateMachine.FindByCustomName(commando.gameObject, "Weapon");
            // Six shots empty the stocks. After each shot, time steps until the Weapon machine
            // leaves HeavyPistol2, so each shot finishes before the next is asked for.
            for (int i = 0; i < 6; i++)
            {
                Assert.True(tap.ExecuteIfReady());
                do World.Run(World.Step); while (weapon.state is HeavyPistol2);
                // The first shot alone is two bullets at 170 percent: 2 × 1.7 × 12 = 40.8 lost,
                // checked to three decimals.
                if (i == 0) Assert.Equal(2 * 1.7f * 12f, World.Lost(enemy), 3);
            }
            Assert.False(tap.ExecuteIfReady());
            // All six stocks come back together: there are none after 2.6 seconds and all six
            // after 2.8.
            World.Run(2.6f);
            Assert.Equal(0, tap.stock);
            World.Run(0.2f);
            Assert.Equal(6, tap.stock);

            var fast = World.Commando(World.Origin + new Vector3(20, 0, 0), "COMMANDO_PRIMARY_ALT1_NAME");
            var fastTarget = World.Enemy(World.Origin + new Vector3(20, 0, 20));
            // At attack speed 2, the same 0.6 seconds deal 4 × 1.7 × 12 = 81.6, twice the two
            // bullets of a single shot.
            fast.baseAttackSpeed = 2f;
            fast.RecalculateStats();
            Assert.True(fast.skillLocator.primary.ExecuteIfReady());
            World.Run(0.6f);
            Assert.Equal(4 * 1.7f * 12f, World.Lost(fastTarget), 3);
        }

        [Fact]
        public void LegacyHeavyTapShootsTwiceAt130Percent()
        {
            var commando = World.Commando(World.Origin);
            var enemy = World.Enemy(World.Origin + new Vector3(0, 0, 20));
            // The legacy state is set straight on the Weapon machine, not through a skill slot,
            // and deals 2 × 1.3 × 12 = 31.2 within 0.6 seconds.
            EntityStateMachine.FindByCustomName(commando.gameObject, "Weapon").SetState(new HeavyPistol());
            World.Run(0.6f);
            Assert.Equal(2 * 1.3f * 12f, World.Lost(enemy), 3);
        }

        [Fact]
        public void PlasmaTapHitsTheLineWithin30AndArcsNearTheWorldHit()
        {
            var commando = World.Commando(World.Origin, "COMMANDO_PRIMARY_ALT2_NAME");
            // The aim is at (0, 0, 40). The enemy on the line at 20 takes 1.5 × 12 = 18, and the
            // one at 35 takes nothing because it is past 30. The one 3 units to the side of the
            // aimed point takes the arc's 0.25 × 12 = 3.
            var onLine = World.Enemy(new Vector3(0, 0.5f, 20));
            var pastRange = World.Enemy(new Vector3(0, 0.125f, 35));
            var nearGround = World.Enemy(new Vector3(3, 0, 40));
            World.Aim(commando, new Vector3(0, 0, 40));
            Assert.True(commando.skillLocator.primary.ExecuteIfReady());
            World.Run(World.Step);
            Assert.Equal(1.5f * 12f, World.Lost(onLine), 3);
            Assert.Equal(0f, World.Lost(pastRange));
            Assert.Equal(0.25f * 12f, World.Lost(nearGround), 3);
        }

        [Fact]
        public void PhaseMissileFiresThreeToSixStunningMissilesByCharge()
        {
            var commando = World.Commando(World.Origin, "COMMANDO_SECONDARY_ALT2_NAME");
            var secondary = commando.skillLocator.secondary;
            // A tap fires three missiles within a second, each dealing 1.8 × 12 = 21.6 with a
            // one-second stun and carrying a directional target finder.
            Assert.True(secondary.ExecuteIfReady());
            World.Run(1f);
            Assert.Equal(3, Spawned(commando).Length);
            Assert.All(Spawned(commando), missile =>
            {
                Assert.Equal("commandoMicroMissile(Clone)", missile.gameObject.name);
                Assert.Equal((1.8f * 12f, DamageType.Stun1s), (missile.GetComponent<ProjectileDamage>().damage, missile.GetComponent<ProjectileDamage>().damageType));
                Assert.NotNull(missile.GetComponent<ProjectileDirectionalTargetFinder>());
            });
            World.Run(3f);
            // Holding the key for 1.55 seconds charges the next volley to six missiles; Spawned
            // still counts the first three, hence 3 + 6.
            commando.inputBank.skill2.down = true;
            Assert.True(secondary.ExecuteIfReady());
            World.Run(1.55f);
            commando.inputBank.skill2.down = false;
            World.Run(1.2f);
            Assert.Equal(3 + 6, Spawned(commando).Length);
        }

        [Fact]
        public void MiniFlamethrowerDeals720PercentCloseMoreWithAttackSpeedAndPushesBackInTheAir()
        {
            var commando = World.Commando(World.Origin, "COMMANDO_SECONDARY_ALT3_NAME");
            var close = World.Enemy(World.Origin + new Vector3(0, 0, 5));
            var far = World.Enemy(World.Origin + new Vector3(0, 0, 30));
            var fast = World.Commando(World.Origin + new Vector3(20, 0, 0), "COMMANDO_SECONDARY_ALT3_NAME");
            var fastTarget = World.Enemy(World.Origin + new Vector3(20, 0, 5));
            fast.baseAttackSpeed = 2f;
            fast.RecalculateStats();
            var flyer = World.Commando(World.Origin + new Vector3(-20, 0, 0), "COMMANDO_SECONDARY_ALT3_NAME");
            // The flyer is marked airborne, so its flames push it back along -z, while the
            // grounded commando's z velocity stays 0.
            flyer.characterMotor.isGrounded = false;
            foreach (var body in new[] { commando, fast, flyer }) Assert.True(body.skillLocator.secondary.ExecuteIfReady());
            World.Run(1.3f);
            // The close enemy at 5 takes 7.2 × 12 = 86.4 in 1.3 seconds and the one at 30 takes
            // nothing; attack speed 2 doubles the damage to 172.8.
            Assert.Equal(7.2f * 12f, World.Lost(close), 2);
            Assert.Equal(0f, World.Lost(far));
            Assert.Equal(2 * 7.2f * 12f, World.Lost(fastTarget), 2);
            Assert.True(flyer.characterMotor.velocity.z < 0f);
            Assert.Equal(0f, commando.characterMotor.velocity.z);
        }

        [Fact]
        public void FlameScorchesACommandosTargetFor2Point5SecondsOnly()
        {
            var commando = World.Commando(World.Origin, "COMMANDO_SECONDARY_ALT3_NAME");
            var enemy = World.Enemy(World.Origin + new Vector3(0, 0, 5));
            float armor = enemy.armor;
            Assert.True(commando.skillLocator.secondary.ExecuteIfReady());
            // After 0.05 seconds of fire, the enemy is scorched and its armor is 25 lower. It is
            // still scorched at 1.2 seconds, and by 3.75 the debuff is gone and its armor is back
            // to the first value.
            World.Run(0.05f);
            Assert.True(enemy.HasBuff(FMCBase.scorchDebuff));
            Assert.Equal(armor - 25f, enemy.armor);
            World.Run(1.15f);
            Assert.True(enemy.HasBuff(FMCBase.scorchDebuff));
            World.Run(2.55f);
            Assert.False(enemy.HasBuff(FMCBase.scorchDebuff));
            Assert.Equal(armor, enemy.armor);

            var other = World.Enemy(World.Origin + new Vector3(50, 0, 0));
            // A hit from a non-Commando attacker does not scorch, even with the BonusToLowHealth
            // damage type.
            other.healthComponent.TakeDamage(new DamageInfo { attacker = enemy.gameObject, damage = 1f, damageType = DamageType.BonusToLowHealth });
            Assert.False(other.HasBuff(FMCBase.scorchDebuff));
        }

        [Fact]
        public void SweepBarrageSeeksEnemiesInFrontOrFiresAhead()
        {
            var commando = World.Commando(World.Origin, "COMMANDO_SPECIAL_CONFG_NAME");
            // Three enemies stand in front and one behind: four seeking bullets of 3.25 × 12 = 39
            // each land only on the front three, 156 in all.
            var front = new[] { World.Enemy(World.Origin + new Vector3(-5, 0, 15)), World.Enemy(World.Origin + new Vector3(0, 0, 20)), World.Enemy(World.Origin + new Vector3(5, 0, 15)) };
            var behind = World.Enemy(World.Origin + new Vector3(0, 0, -10));
            var alone = World.Commando(World.Origin + new Vector3(100, 0, 0), "COMMANDO_SPECIAL_CONFG_NAME");
            World.Enemy(World.Origin + new Vector3(100, 0, -10));
            var fast = World.Commando(World.Origin + new Vector3(200, 0, 0), "COMMANDO_SPECIAL_CONFG_NAME");
            fast.baseAttackSpeed = 2f;
            fast.RecalculateStats();

            var seeking = World.Bullets(() => { commando.skillLocator.special.ExecuteIfReady(); World.Run(1.1f); });
            Assert.Equal(4, seeking.Count);
            Assert.All(seeking, shot => Assert.Equal(3.25f * 12f, shot.bullet.damage));
            Assert.Equal(4 * 3.25f * 12f, front.Sum(World.Lost), 2);
            Assert.Equal(0f, World.Lost(behind));

            // With its only enemy behind it, the lone Commando's four bullets all go straight
            // along forward, (0, 0, 1).
            var ahead = World.Bullets(() => { alone.skillLocator.special.ExecuteIfReady(); World.Run(1.1f); });
            Assert.Equal(4, ahead.Count);
            Assert.All(ahead, shot => Assert.Equal(Vector3.forward, shot.bullet.aimVector));

            // Attack speed 2 doubles the barrage to eight bullets.
            Assert.Equal(8, World.Bullets(() => { fast.skillLocator.special.ExecuteIfReady(); World.Run(1.1f); }).Count);
        }

        [Fact]
        public void SparkChaserFiresOneOrbAt600Percent()
        {
            var commando = World.Commando(World.Origin, "COMMANDO_SPECIAL_ALT2_NAME");
            // The orb exists right after the skill fires, before any time runs, and deals 6 × 12 =
            // 72.
            Assert.True(commando.skillLocator.special.ExecuteIfReady());
            var orb = Spawned(commando).Single();
            Assert.Equal("commandoPlasmaOrb(Clone)", orb.gameObject.name);
            Assert.Equal(6f * 12f, orb.GetComponent<ProjectileDamage>().damage);
        }
    }
}
