/*
 * Applies optional Commando skill changes chosen in the configuration. RebalanceConfig binds the
 * toggles and must run first, because Rebalance reads their Value properties. Rebalance takes the
 * body's SkillLocator and picks skill definitions by variant index. For each enabled toggle it
 * either edits shared prefabs and skill definitions directly, or subscribes On/IL hooks that
 * rewrite values each time a state or attack runs. Hooks persist once subscribed, so every further
 * call to Rebalance subscribes them again.
 */
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using EntityStates.Commando.CommandoWeapon;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using System;
using UnityEngine;
using static BepInEx.BepInDependency;
using static RoR2.BulletAttack;

namespace CalraTec
{
    internal class SkillEdits : FMCBase
	{
		/// <summary>
		/// Each toggle stays null until RebalanceConfig binds it. FixSlide, FixSlideJump, FixRoll
		/// and the roll settings bound in RebalanceConfig come from the base class, not from this
		/// one.
		/// </summary>
		public static ConfigEntry<bool> FixDoubleTap { get; set; }
		public static ConfigEntry<bool> FixPhaseRound { get; set; }
		public static ConfigEntry<bool> FixPhaseBlast { get; set; }
		public static ConfigEntry<bool> FixSoupFire { get; set; }
		public static ConfigEntry<bool> FixGrenade { get; set; }
		public static ConfigEntry<bool> OldGrenade { get; set; }
		public static ConfigEntry<bool> StickyGrenades { get; set; }
		public static ConfigEntry<bool> RoundChain { get; set; }
		public static ConfigEntry<bool> DoubleTapSpeed { get; set; }
		public static ConfigEntry<bool> RoundDamage { get; set; }
		public static ConfigEntry<bool> RollStun { get; set; }

		/// <summary>
		/// A shared static, so changing it before Rebalance runs changes the Phase Round size. The
		/// default 2,2,2 doubles the prefab and its ghost.
		/// </summary>
		public static Vector3 roundScale = new Vector3(2, 2, 2);
		internal static void Rebalance(SkillLocator sl)
        {
			// Variant indices follow the loadout order, and an index that is out of range throws.
			// Below, pistol (secondary 0) gets the Phase Round text and doubletap (secondary 1)
			// gets the Phase Blast text.
			SkillFamily commandoPrimary = sl.primary.skillFamily;
			SkillFamily commandoSecondary = sl.secondary.skillFamily;
			SkillFamily commandoUtility = sl.utility.skillFamily;
			SkillFamily commandoSpecial = sl.special.skillFamily;
			SkillDef fire = commandoPrimary.variants[0].skillDef;
			SkillDef pistol = commandoSecondary.variants[0].skillDef;
			SkillDef doubletap = commandoSecondary.variants[1].skillDef;
			SkillDef roll = commandoUtility.variants[0].skillDef;
			SkillDef barrage = commandoSpecial.variants[0].skillDef;
			SkillDef grenade = commandoSpecial.variants[1].skillDef;
			if (FixDoubleTap.Value || FixSoupFire.Value)
			{
				// This hook sees every BulletAttack in the game. It matches only by the
				// instantiated body's GameObject name and the default falloff. The fields are set
				// before orig so that the vanilla Fire reads the 160 range and zero minimum
				// spread.
				On.RoR2.BulletAttack.Fire += (orig, self) =>
				{
					bool isCommando = self.owner.name == "CommandoBody(Clone)";
					bool isDefaultFalloff = self.falloffModel == BulletAttack.FalloffModel.DefaultBullet;
					if (isCommando && isDefaultFalloff)
					{
						self.maxDistance = 160f;
						self.minSpread = 0f;
					}
					orig(self);
				};
			}
			if (FixDoubleTap.Value || DoubleTapSpeed.Value)
			{
				// These statics are rewritten on every entry, before orig reads them. With both
				// toggles on, the duration becomes 0.19. With only the speed revert it is 0.2.
				// With neither, baseDuration keeps whatever value it already had.
				On.EntityStates.Commando.CommandoWeapon.FirePistol2.OnEnter += (orig, self) =>
				{
					if (DoubleTapSpeed.Value)
                    {
						FirePistol2.baseDuration = 0.2f;
						if (FixDoubleTap.Value)
                        {
							FirePistol2.baseDuration = 0.19f;
						};
					}
					if (FixDoubleTap.Value)
                    {
						FirePistol2.spreadBloomValue = 0.18f;
					}
					orig(self);
				};
			}
			// The block also runs when only chaining is off, because the hit event must still be
			// cleared and the description rewritten.
			if (FixPhaseRound.Value || RoundDamage.Value || !RoundChain.Value)
			{
				// These are the loaded prefab assets, so the edits apply to every projectile
				// spawned from them afterwards.
				GameObject round = Resources.Load<GameObject>("prefabs/projectiles/fmjramping");
				GameObject roundGhost = Resources.Load<GameObject>("prefabs/projectileghosts/fmjrampingghost");
				if (FixPhaseRound.Value)
				{
					round.transform.localScale = roundScale;
					roundGhost.transform.localScale = roundScale;
				}
				ProjectileOverlapAttack component = round.GetComponent<ProjectileOverlapAttack>();
				if (RoundDamage.Value)
					component.damageCoefficient = 4f / 3f;
				if (!RoundChain.Value)
					component.onServerHit = null;
				// With chaining on and damage off, the description starts with the Ramping tag and
				// quotes 300%.
				string descToken = RoundChain.Value ? "<style=cIsDamage>Ramping</style>. " : "";
				descToken += "Fire a a <style=cIsDamage>piercing</style> bullet for ";
				descToken += RoundDamage.Value ? "<style=cIsDamage>400% damage</style>." : "<style=cIsDamage>300% damage</style>.";
				descToken += " Goes through terrain.";
				pistol.skillDescriptionToken = descToken;
				// The keyword is always registered, but it is attached only with chaining on.
				// Otherwise keywordTokens keeps its current value.
				LanguageAPI.Add("KEYWORD_RAMPING", "<style=cKeywordName>Ramping</style><style=cSub>This skill is boosted by <style=cIsDamage>40%</style> of its original damage every time it hits an enemy.</style>");
				if (RoundChain.Value)
					pistol.keywordTokens = new string[] { "KEYWORD_RAMPING" };
			}
			if (FixPhaseBlast.Value)
			{
				// The first blast fires inside orig with force 100. Setting 500 afterwards means
				// later shots of this state use it, and the description calls that the second
				// blast's knockback. The 1.75 coefficient matches the 175% in the text.
				On.EntityStates.Commando.CommandoWeapon.FireShotgunBlast.OnEnter += (orig, self) =>
				{
					self.force = 100f;
					self.damageCoefficient = 1.75f;
					orig(self);
					self.force = 500f;
				};
				doubletap.skillDescriptionToken = "Fire two close-range blasts that deal <style=cIsDamage>8x175% damage</style> total. The second blast has <style=cIsDamage>additional knockback</style>.";
			}
			if (FixSlide.Value && !FixSlideJump.Value)
			{
				// The cursor starts at the beginning of OnEnter, so this pushes `this` and calls
				// the delegate before any vanilla code runs. The hook is only subscribed when
				// slide armor is on and the slide jump fix is off.
				IL.EntityStates.Commando.SlideState.OnEnter += (il) =>
				{
					ILCursor c = new ILCursor(il);
					c.Emit(OpCodes.Ldarg_0);
					c.EmitDelegate<Action<EntityStates.Commando.SlideState>>((state) =>
					{
						// These Unity null checks skip the buff when the state has no machine or
						// body.
						if (state.outer)
						{
							if (state.outer.commonComponents.characterBody)
							{
								state.outer.commonComponents.characterBody.AddTimedBuff(rollBuff, 0.5f);
							}
						}
					});
				};
			}
			if (FixSoupFire.Value)
			{
				barrage.baseRechargeInterval = 7.5f;
				barrage.skillDescriptionToken = "<style=cIsDamage>Stunning</style>. Fire repeatedly for <style=cIsDamage>12x90% damage</style> per bullet, gaining additional shots with higher attack speed.";
				// Stores the barrage's current keyword tokens into the base-class field
				// stunKeyword.
				stunKeyword = barrage.keywordTokens;
				// The statics are set on every entry, before orig reads them. With 12 shots at
				// 90%, a burst where every shot hits deals 1080% in total.
				On.EntityStates.Commando.CommandoWeapon.FireBarrage.OnEnter += (orig, self) =>
				{
					FireBarrage.baseBulletCount = 12;
					FireBarrage.baseDurationBetweenShots = 0.08f;
					FireBarrage.damageCoefficient = 0.9f;
					FireBarrage.spreadBloomValue = 0.90f;
					FireBarrage.maxSpread = 2.0f;
					FireBarrage.minSpread = 0.7f;
					orig(self);
				};
			}
			if (FixGrenade.Value || StickyGrenades.Value || OldGrenade.Value)
			{
				// Edits to the loaded grenade prefab affect every grenade spawned later.
				GameObject prefab = Resources.Load<GameObject>("prefabs/projectiles/commandogrenadeprojectile");
				ProjectileDamage projectileDamage = prefab.GetComponent<ProjectileDamage>();
				ProjectileImpactExplosion projectileExplosion = prefab.GetComponent<ProjectileImpactExplosion>();
				if (FixGrenade.Value)
				{
					projectileDamage.damageType = DamageType.CrippleOnHit;
					projectileExplosion.blastRadius = 12f;
					// Registers the text for KEYWORD_SHATTERING. Only the FixGrenade description
					// branches attach that key to the skill.
					LanguageAPI.Add("KEYWORD_SHATTERING", "<style=cKeywordName>Scorched</style><style=cSub><style=cIsDamage>Reduces armor by -25</style> for 2.5 seconds.</style>");
				}
				if (StickyGrenades.Value)
                {
					// Reusing an existing component keeps repeated calls from adding a second
					// sticky component.
					ProjectileStickOnImpact stickyComponent = prefab.GetComponent<ProjectileStickOnImpact>();
					if (!stickyComponent)
					{
						stickyComponent = prefab.AddComponent<ProjectileStickOnImpact>();
					}
					stickyComponent.stickParticleSystem = null;
					// With the world ignored and characters not ignored, the grenade sticks only
					// to characters.
					stickyComponent.ignoreWorld = true;
					stickyComponent.ignoreCharacters = false;
					stickyComponent.alignNormals = true;
					stickyComponent.stickEvent = null;
				}
				// At most one of the three branches writes the description; with only Old Grenade
				// Physics on, none does. Only the branches with FixGrenade attach the keyword.
				if (FixGrenade.Value && !StickyGrenades.Value)
                {
					grenade.skillDescriptionToken = "<style=cIsDamage>Scorching</style>. Throw a grenade that explodes for <style=cIsDamage>700% damage</style>. Can hold up to 2.";
					grenade.keywordTokens = new string[] { "KEYWORD_SHATTERING" };
				}
				if (!FixGrenade.Value && StickyGrenades.Value)
                {
					grenade.skillDescriptionToken = "Throw a grenade that sticks to enemies and explodes for <style=cIsDamage>700% damage</style>. Can hold up to 2.";
				}
				if (FixGrenade.Value && StickyGrenades.Value)
                {
					grenade.skillDescriptionToken = "<style=cIsDamage>Scorching</style>. Throw a grenade that sticks to enemies and explodes for <style=cIsDamage>700% damage</style>. Can hold up to 2.";
					grenade.keywordTokens = new string[] { "KEYWORD_SHATTERING" };
				}
				// Each run adds another modifier.
				if (OldGrenade.Value)
                {
					PhysicsImpactSpeedModifier modifier = prefab.AddComponent<PhysicsImpactSpeedModifier>();
					// On impact this keeps the speed along the contact normal and scales the
					// perpendicular part to 0.3. For example, 20 units/s along the surface drops
					// to 6.
					modifier.normalSpeedModifier = 1f;
					modifier.perpendicularSpeedModifier = 0.3f;
				}

			}
		}
		/// <summary>
		/// Every entry goes in the "Vanilla" section. The section and key strings identify saved
		/// values, so renaming one makes BepInEx create a fresh entry with its default value.
		/// </summary>
		internal static void RebalanceConfig()
        {
			FixDoubleTap = FMConfig.Bind("Vanilla", "Double Tap Fix", true, "Toggles whether Double Tap has slightly reduced accuracy, and slightly improved attack speed if the nerf below is toggled on.");
			DoubleTapSpeed = FMConfig.Bind("Vanilla", "Revert Double Tap AS", false, "Reverts Double Tap's firing speed to pre-anniversary update. Disabled by default.");
			FixPhaseRound = FMConfig.Bind("Vanilla", "Phase Round Size", true, "Toggles whether Phase Round's size is increased by 2x.");
			RoundDamage = FMConfig.Bind("Vanilla", "Phase Round Damage", false, "Toggles whether Phase Round is buffed to 400% damage.");
			RoundChain = FMConfig.Bind("Vanilla", "Phase Round Chaining", true, "Toggles whether Phase Round gains bonus damage on consecutive hits.");
			FixPhaseBlast = FMConfig.Bind("Vanilla", "Phase Blast Fix", true, "Toggles whether Phase Blast's damage is reworked - -25% damage per shot, but the second hit has more force.");
			FixRoll = FMConfig.Bind("Vanilla", "Tactical Dive Fix", true, "Toggles whether Tactical Dive is reworked - gives armor, lower distance/duration, 2 charges, and stuns at beginning of dash.");
			RollArmorConfig = FMConfig.Bind("Vanilla", "Tactical Dive Armor", 100, "How much armor Tactical Dive gives for its duration.");
			RollInvincibility = FMConfig.Bind("Vanilla", "Tactical Dive Invincibility?", false, "Toggles whether Tactical Dive gives invincibility instead of armor. I don't think it needs it, but I'm not the final authority on that lol");
			RollStun = FMConfig.Bind("Vanilla", "Tactical Dive Stun", true, "Toggles whether Tactical Dive stuns nearby targets on use. Does nothing if the dive fix isn't enabled");
			FixSlideJump = FMConfig.Bind("Vanilla", "Tactical Slide Fix", true, "Toggles whether aerial Tactical Slide is given a +20% velocity buff.");
			FixSlide = FMConfig.Bind("Vanilla", "Tactical Slide Armor?", false, "Toggles whether Tactical Slide gains the same buff as Tactical Dive while grounded (or always if Slide Fix isn't enabled). Disabled by default for balancing purposes.");
			FixSoupFire = FMConfig.Bind("Vanilla", "Suppressive Fire Fix", true, "Toggles whether Suppressive Fire is rebalanced - lower damage, but double bullet count and reworked cooldown.");
			FixGrenade = FMConfig.Bind("Vanilla", "Frag Grenade Fix", true, "Toggles whether Frag Grenade is buffed - slightly larger radius, and applies Shattered on hit.");
			StickyGrenades = FMConfig.Bind("Vanilla", "Sticky Grenades", false, "Toggles whether Frag Grenades stick to enemies on contact. Disabled by default.");
			OldGrenade = FMConfig.Bind("Vanilla", "Old Grenade Physics", false, "Toggles whether Frag Grenades act like they did pre-anniversary update (losing most of their forward momentum on impact). Disabled by default.");
		}
    }
}
