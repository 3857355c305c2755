/*
 * Plays the game's Commando skills as the plugin reworks them under the settings GameTest turns
 * on. Tests fire skills through the skill locator and step physics with World.Run. They record
 * bullets or hits with World's temporary hooks and measure damage as max health minus current
 * health. Two tests rerun the load in an isolated context with other Vanilla settings.
 */
using System.Linq;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace CalraTec.Tests
{
    /// <summary>The game's own Commando skills, as the plugin reworks them.</summary>
    public class VanillaSkillTests : GameTest
    {
        [Fact]
        public void DoubleTapReachesFarWithoutMinimumSpread()
        {
            var commando = World.Commando(World.Origin);
            // The enemy stands 150 units away, inside the 160 maximum distance asserted below.
            var far = World.Enemy(World.Origin + new Vector3(0, 0, 150));
            var bullets = World.Bullets(() => Assert.True(commando.skillLocator.primary.ExecuteIfReady()));
            Assert.Equal(160f, bullets.Single().bullet.maxDistance);
            Assert.Equal(0f, bullets.Single().bullet.minSpread);
            // A loss of 12 is the same damage unit the other tests multiply coefficients by, so
            // the far shot lands undiminished.
            Assert.Equal(12f, World.Lost(far));
            Assert.Equal(0.18f, FirePistol2.spreadBloomValue);
            Assert.Equal(0.19f, FirePistol2.baseDuration);
        }

        [Fact]
        public void PhaseRoundIsDoubledAt400PercentWithoutChaining()
        {
            var commando = World.Commando(World.Origin);
            Assert.True(commando.skillLocator.secondary.ExecuteIfReady());
            var round = Object.FindObjectsOfType<ProjectileController>().Single(p => p.owner == commando.gameObject);
            Assert.Equal(new Vector3(2, 2, 2), round.transform.localScale);
            var overlap = round.GetComponent<ProjectileOverlapAttack>();
            // onServerHit being null means hits start no chain, since GameTest set "Phase Round
            // Chaining = false".
            Assert.Equal(4f / 3f, overlap.damageCoefficient);
            Assert.Null(overlap.onServerHit);
            var phaseRound = commando.skillLocator.secondary.skillDef;
            Assert.Equal("Fire a a <style=cIsDamage>piercing</style> bullet for <style=cIsDamage>400% damage</style>. Goes through terrain.", phaseRound.skillDescriptionToken);
            Assert.DoesNotContain("KEYWORD_RAMPING", phaseRound.keywordTokens);
        }

        [Fact]
        public void PhaseBlastHitsFor175PercentWithMoreForceOnTheSecondBlast()
        {
            // This selects the Phase Blast variant in place of the default secondary.
            var commando = World.Commando(World.Origin, "COMMANDO_SECONDARY_ALT1_NAME");
            var enemy = World.Enemy(World.Origin + new Vector3(0, 0, 5));
            var bullets = World.Bullets(() =>
            {
                Assert.True(commando.skillLocator.secondary.ExecuteIfReady());
                // Half a second lets the second blast fire, so both bullet attacks are recorded.
                World.Run(0.5f);
            });
            Assert.Equal(new[] { 100f, 500f }, bullets.Select(b => b.bullet.force));
            // Eight pellets at 175% of 12 give 168 damage, compared to three decimals.
            Assert.Equal(8 * 1.75f * 12f, World.Lost(enemy), 3);
            Assert.StartsWith("Fire two close-range blasts that deal <style=cIsDamage>8x175% damage</style>", commando.skillLocator.secondary.skillDef.skillDescriptionToken);
        }

        [Fact]
        public void SuppressiveFireShoots12BulletsAndStuns()
        {
            var commando = World.Commando(World.Origin);
            var barrage = commando.skillLocator.special;
            var bullets = World.Bullets(() =>
            {
                Assert.True(barrage.ExecuteIfReady());
                // At 0.08 s apart, 12 shots span about 0.88 s, so 1.5 s covers the whole barrage.
                World.Run(1.5f);
            });
            Assert.Equal(12, bullets.Count);
            // Each bullet deals 90% of 12, which is 10.8.
            Assert.All(bullets, b => Assert.Equal(0.9f * 12f, b.bullet.damage, 3));
            // Zip pairs each bullet with the next one. Because time only advances in 0.01 s steps,
            // each gap may differ from 0.08 by one step.
            Assert.All(bullets.Zip(bullets.Skip(1), (a, b) => b.time - a.time), gap => Assert.InRange(gap, 0.08f - World.Step, 0.08f + World.Step));
            Assert.Equal(7.5f, barrage.skillDef.baseRechargeInterval);
            Assert.StartsWith("<style=cIsDamage>Stunning</style>. Fire repeatedly for <style=cIsDamage>12x90% damage</style>", barrage.skillDef.skillDescriptionToken);
            var phaseMissile = commando.skillLocator.secondary.skillFamily.variants.Single(v => v.skillDef.skillName == "COMMANDO_SECONDARY_ALT2_NAME").skillDef;
            // Phase Missile must carry the same keywords as the barrage, including stunning.
            Assert.Equal(barrage.skillDef.keywordTokens, phaseMissile.keywordTokens);
            Assert.Contains("KEYWORD_STUNNING", phaseMissile.keywordTokens);
        }

        [Fact]
        public void FragGrenadeScorchesWiderAndSticksWithOldPhysics()
        {
            // The prefab is read straight from resources, so these values show the plugin changed
            // the shared prefab itself.
            var grenade = Resources.Load<GameObject>("prefabs/projectiles/commandogrenadeprojectile");
            Assert.Equal(DamageType.CrippleOnHit, grenade.GetComponent<ProjectileDamage>().damageType);
            Assert.Equal(12f, grenade.GetComponent<ProjectileImpactExplosion>().blastRadius);
            var sticky = grenade.GetComponent<ProjectileStickOnImpact>();
            // With "Sticky Grenades = true", the grenade ignores terrain for sticking but still
            // sticks to characters.
            Assert.True(sticky.ignoreWorld);
            Assert.False(sticky.ignoreCharacters);
            Assert.Equal(0.3f, grenade.GetComponent<PhysicsImpactSpeedModifier>().perpendicularSpeedModifier);
            // variants[1] is the second special, the grenade.
            var def = FMCBase.commandoBodyPrefab.GetComponent<SkillLocator>().special.skillFamily.variants[1].skillDef;
            Assert.StartsWith("<style=cIsDamage>Scorching</style>. Throw a grenade that sticks to enemies", def.skillDescriptionToken);
            Assert.Equal(new[] { "KEYWORD_SHATTERING" }, def.keywordTokens);
        }

        [Fact]
        public void TacticalDiveArmorsTwiceAndStunsOnlyAdjacentEnemies()
        {
            var commando = World.Commando(World.Origin);
            // The enemy at 1 unit should be stunned, while the one at 10 units should be out of
            // reach.
            var near = World.Enemy(World.Origin + new Vector3(1, 0, 0));
            World.Enemy(World.Origin + new Vector3(10, 0, 0));
            var dive = commando.skillLocator.utility;
            float armor = commando.armor;
            // Hits records each hit before the game applies it, so victim and damage are as dealt.
            var hits = World.Hits(() => Assert.True(dive.ExecuteIfReady()));
            Assert.Equal(near.healthComponent, hits.Single().victim);
            // The stun arrives as a zero-damage hit typed Stun1s.
            Assert.Equal((0f, DamageType.Stun1s), (hits.Single().hit.damage, hits.Single().hit.damageType));
            World.Run(World.Step);
            Assert.Equal(armor + 100f, commando.armor);
            World.Run(0.1f);
            Assert.True(commando.transform.position.z > World.Origin.z);
            // Another 0.3 s, about 0.41 s after the dive, and the armor bonus is gone.
            World.Run(0.3f);
            Assert.Equal(armor, commando.armor);
            Assert.True(dive.ExecuteIfReady());
            // After the second dive the skill stays unavailable for 0.4 s and is ready again
            // within a further 2.3 s.
            World.Run(0.4f);
            Assert.False(dive.ExecuteIfReady());
            World.Run(2.3f);
            Assert.True(dive.ExecuteIfReady());
        }

        [Fact]
        public void TacticalSlideSlidesWithArmorOrJumpsWhileFiring()
        {
            var slider = World.Commando(World.Origin, "COMMANDO_UTILITY_ALT_NAME");
            Assert.True(slider.skillLocator.utility.ExecuteIfReady());
            // The primary can fire while sliding.
            Assert.True(slider.skillLocator.primary.ExecuteIfReady());
            World.Run(0.1f);
            Assert.True(slider.HasBuff(FMCBase.rollBuff));
            Assert.True(slider.transform.position.z > World.Origin.z);
            // By 1.1 s the slide has ended and its armor buff is removed.
            World.Run(1f);
            Assert.False(slider.HasBuff(FMCBase.rollBuff));

            var jumper = World.Commando(World.Origin, "COMMANDO_UTILITY_ALT_NAME");
            // An airborne body jumps instead: vertical speed is 1.2 times jump power, with no
            // armor buff.
            jumper.characterMotor.isGrounded = false;
            Assert.True(jumper.skillLocator.utility.ExecuteIfReady());
            Assert.Equal(1.2f * jumper.jumpPower, jumper.characterMotor.velocity.y);
            Assert.False(jumper.HasBuff(FMCBase.rollBuff));
        }

        [Fact]
        public void DiveInvincibilityAndNoStunTakeEffect() => World.Isolated(typeof(VanillaSkillTests), nameof(DiveWithInvincibilityWithoutStun));

        private static void DiveWithInvincibilityWithoutStun()
        {
            World.Load("[Vanilla]", "Tactical Dive Invincibility? = true", "Tactical Dive Stun = false");
            var commando = World.Commando(World.Origin);
            var near = World.Enemy(World.Origin + new Vector3(1, 0, 0));
            float armor = commando.armor;
            // With the stun off, the dive deals no hits at all, and the armor doesn't rise.
            Assert.Empty(World.Hits(() => commando.skillLocator.utility.ExecuteIfReady()));
            World.Run(World.Step);
            Assert.Equal(armor, commando.armor);
            commando.healthComponent.TakeDamage(new DamageInfo { attacker = near.gameObject, damage = 50f });
            // During the dive a 50-damage hit takes no health; after 0.4 s more, the same hit
            // lands in full.
            Assert.Equal(0f, World.Lost(commando));
            World.Run(0.4f);
            commando.healthComponent.TakeDamage(new DamageInfo { attacker = near.gameObject, damage = 50f });
            Assert.Equal(50f, World.Lost(commando));
        }

        [Fact]
        public void GameSlideGetsArmorThroughTheIlHook() => World.Isolated(typeof(VanillaSkillTests), nameof(GameSlideWithArmor));

        private static void GameSlideWithArmor()
        {
            // With the slide fix off, the game's own SlideState stays in place, and the armor buff
            // comes from the hook.
            World.Load("[Vanilla]", "Tactical Slide Fix = false", "Tactical Slide Armor? = true");
            var commando = World.Commando(World.Origin, "COMMANDO_UTILITY_ALT_NAME");
            Assert.Equal(typeof(EntityStates.Commando.SlideState), commando.skillLocator.utility.skillDef.activationState.stateType);
            Assert.True(commando.skillLocator.utility.ExecuteIfReady());
            Assert.True(commando.HasBuff(FMCBase.rollBuff));
            // The buff still holds at 0.45 s and is gone by 0.55 s.
            World.Run(0.45f);
            Assert.True(commando.HasBuff(FMCBase.rollBuff));
            World.Run(0.1f);
            Assert.False(commando.HasBuff(FMCBase.rollBuff));
        }
    }
}
