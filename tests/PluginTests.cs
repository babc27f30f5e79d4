/*
 * Tests that load the plug-in once through Game and check its four Commando primaries: how they
 * are registered, how they fire, and what they deal, heal, raise and refund. Each test calls
 * Game.Spawn, which clears Game.Hits and places a fresh shooter and target on a new lane, so
 * results from earlier tests do not mix in. Game.Fire presses the primary and steps the clock
 * until the state machine is Idle. Because Hits and the clock are static, the assembly attribute
 * runs the tests one at a time.
 */
using BetterUI;
using EntityStates;
using FlavoredCommando.Skills;
using R2API;
using R2API.ContentManagement;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class PluginTests
{
	const string TripleTapName = "FlavoredCommandoPrimaryTripleTap", HeadshotName = "FlavoredCommandoPrimaryHeadshot", BusterShotName = "FlavoredCommandoPrimaryBusterShot", PhaseSlugName = "FlavoredCommandoPrimaryPhaseSlug";

	/// <summary>
	/// Game.Hits records bullets and echoes alike, so the tests split them by the modded damage
	/// type that the plug-in tags echoes with.
	/// </summary>
	static bool IsEcho(DamageInfo info) => DamageAPI.HasModdedDamageType(info, FlavoredCommando.FlavoredCommando.tripleTapEcho);

	[Fact]
	public void LoadingAddsTheFourPrimariesAfterTheStockOne()
	{
		// The captured console output ends with this line only when Awake ran to its end.
		Assert.EndsWith("Awake done.", Game.Log.Trim());
		SkillDef[] defs = Game.Family.variants.Select(variant => variant.skillDef).ToArray();
		// The stock pistol stays first and the four follow in this order, so defs[1] is Triple Tap
		// and Skip(1) gives the added four throughout.
		Assert.Equal(new[] { "StandInCommandoPistol", TripleTapName, HeadshotName, BusterShotName, PhaseSlugName }, defs.Select(def => def.skillName));
		Assert.Equal(new[] { typeof(TripleTap), typeof(Headshot), typeof(BusterShot), typeof(PhaseSlug) }, defs.Skip(1).Select(def => def.activationState.stateType));
		Assert.All(defs.Skip(1), def =>
		{
			Assert.IsType<SteppedSkillDef>(def);
			Assert.Equal(def.skillName, def.name);
			Assert.Contains(def, ContentAddition.skillDefs);
		});
		Assert.Equal("tripleTapIconAlt.png", defs[1].icon.name);
		// Assert.Same checks that Headshot, Buster Shot and Phase Slug reuse this exact sprite
		// object, not a copy.
		Sprite swapIcon = Resources.Load<SkillDef>("skilldefs/toolbotbody/toolbotbodyswap").icon;
		Assert.All(defs.Skip(2), def => Assert.Same(swapIcon, def.icon));
		// Three distinct values show that each damage type was registered separately.
		Assert.Equal(3, new[] { FlavoredCommando.FlavoredCommando.tripleTapEcho, FlavoredCommando.FlavoredCommando.busterShotHeal, FlavoredCommando.FlavoredCommando.phaseSlugRefund }.Distinct().Count());
		// Only Phase Slug has a cooldown: 6 s, started on activation. It also needs a fresh key
		// press and can be interrupted only at Skill priority.
		Assert.Equal(new[] { 0f, 0f, 0f, 6f }, defs.Skip(1).Select(def => def.baseRechargeInterval));
		Assert.Equal(new[] { true, true, true, false }, defs.Skip(1).Select(def => def.beginSkillCooldownOnSkillEnd));
		Assert.Equal(new[] { false, false, false, true }, defs.Skip(1).Select(def => def.mustKeyPress));
		Assert.Equal(new[] { InterruptPriority.Any, InterruptPriority.Any, InterruptPriority.Any, InterruptPriority.Skill }, defs.Skip(1).Select(def => def.interruptPriority));
		Assert.Equal(new[] { "Triple Tap", "Headshot", "Buster Shot", "Phase Slug" }, defs.Skip(1).Select(def => Language.GetString(def.skillNameToken)));
		Assert.All(defs.Skip(1), def => Assert.Contains("damage", Language.GetString(def.skillDescriptionToken)));
	}

	[Fact]
	public void TripleTapFiresThreeAlternatingBulletsEachWithAnEcho()
	{
		// Fire counts whole fixed steps, so the allowed range reaches three steps past the
		// expected duration. The second case also turns the aim toward -x to test echo aiming.
		foreach ((float attackSpeed, float duration, bool towardWorldOrigin) in new[] { (1f, 0.45f, false), (2.5f, 0.1875f, true) })
		{
			(CharacterBody shooter, CharacterBody target) = Game.Spawn(TripleTapName, attackSpeed: attackSpeed);
			if (towardWorldOrigin)
			{
				// The echo is aimed into the target, whichever way the shot went.
				shooter.aimDirection = new Vector3(-1f, 0f, 0f);
				target.transform.position = shooter.transform.position + new Vector3(-5f, 0f, 0f);
			}
			float took = Game.Fire(shooter);
			Assert.InRange(took, duration, duration + 3 * Time.fixedDeltaTime);
			Assert.Equal(new[] { "MuzzleLeft", "MuzzleRight", "MuzzleLeft" }, Game.Muzzles);
			Assert.Equal(new[] { 5f, 5f, 5f }, Game.Hits.Where(hit => !IsEcho(hit.info)).Select(hit => hit.info.damage));
			var echoes = Game.Hits.Where(hit => IsEcho(hit.info)).Select(hit => hit.info).ToArray();
			Assert.Equal(3, echoes.Length);
			Assert.All(echoes, echo => Assert.Equal((1f, 0.2f), (echo.damage, echo.procCoefficient)));
			// The target starts at 100: three bullets of 5 and three echoes of 1 leave 82.
			Assert.Equal(100f - 3 * 5f - 3 * 1f, target.healthComponent.health, 3);
		}
	}

	[Fact]
	public void TripleTapMakesNoEchoFromAZeroProcOrRejectedHit()
	{
		(CharacterBody shooter, CharacterBody target) = Game.Spawn(TripleTapName);
		// A zero-proc hit from the shooter must launch no echo bullet, so Hits stays empty.
		target.healthComponent.TakeDamage(new DamageInfo { attacker = shooter.gameObject, damage = 5f, procCoefficient = 0f });
		Assert.Empty(Game.Hits);
		// This attacker has a CharacterBody but no SkillLocator. Health falls only by the two
		// direct 5s, to 90, so no echo is added.
		var bare = new GameObject("BodyWithoutSkillLocator");
		bare.SetActive(false);
		bare.AddComponent<CharacterBody>();
		target.healthComponent.TakeDamage(new DamageInfo { attacker = bare, damage = 5f, procCoefficient = 1f });
		Assert.Equal(90f, target.healthComponent.health);
		// God mode rejects the three bullets. They are still recorded, but none of them carries
		// the echo type.
		target.healthComponent.godMode = true;
		Game.Fire(shooter);
		Assert.Equal(3, Game.Hits.Count);
		Assert.All(Game.Hits, hit => Assert.True(hit.info.rejected && !IsEcho(hit.info)));
	}

	[Fact]
	public void HeadshotCritsGainHalfTheCritChance()
	{
		(CharacterBody shooter, CharacterBody target) = Game.Spawn(HeadshotName, baseCrit: 100f);
		Game.Fire(shooter);
		var hit = Assert.Single(Game.Hits).info;
		Assert.True(hit.crit);
		// At 100 crit the 15-damage shot crits, and its damage gains half the crit chance, 50%,
		// giving 22.5.
		Assert.Equal(15f * 1.5f, hit.damage, 3);

		shooter.baseCrit = 40f;
		shooter.RecalculateStats();
		// At 40 crit, a crit hit of 10 gains 20% and becomes 12, while a non-crit hit stays 10.
		// The DamageInfo's damage is changed in place.
		foreach ((bool crit, float damage) in new[] { (true, 12f), (false, 10f) })
		{
			var info = new DamageInfo { attacker = shooter.gameObject, damage = 10f, crit = crit, procCoefficient = 1f };
			target.healthComponent.TakeDamage(info);
			Assert.Equal(damage, info.damage, 3);
		}
	}

	[Fact]
	public void PrimariesRaiseBaseCritOrArmorOnlyWhenLower()
	{
		// One base value feeds both crit and armor. Headshot lifts crit to 10 and Buster Shot
		// lifts armor to 12 only when the base is below that. Triple Tap changes neither.
		foreach ((string skillName, float baseValue, float crit, float armor) in new[] { (HeadshotName, 0f, 10f, 0f), (HeadshotName, 40f, 40f, 40f), (BusterShotName, 0f, 0f, 12f), (BusterShotName, 20f, 20f, 20f), (TripleTapName, 0f, 0f, 0f) })
		{
			(CharacterBody shooter, _) = Game.Spawn(skillName, baseCrit: baseValue);
			shooter.baseArmor = baseValue;
			shooter.RecalculateStats();
			Assert.Equal((crit, armor), (shooter.crit, shooter.armor));
		}
	}

	[Fact]
	public void BusterShotPelletsEachHealOnePercent()
	{
		(CharacterBody shooter, CharacterBody target) = Game.Spawn(BusterShotName);
		// With 100 max health, eight pellets each healing 1% take health from 50 to 58.
		shooter.healthComponent.health = 50f;
		Game.Fire(shooter);
		Assert.Equal(8, Game.Hits.Count);
		Assert.All(Game.Hits, hit =>
		{
			Assert.Equal(3f, hit.info.damage, 3);
			Assert.Equal(0.2f, hit.info.procCoefficient);
		});
		Assert.Equal(58f, shooter.healthComponent.health, 3);
		Assert.Equal(100f - 8 * 3f, target.healthComponent.health, 3);
	}

	[Fact]
	public void BusterShotHealsNothingOnRejectedPelletsAndStopsAt50m()
	{
		// Under god mode all 8 pellets are rejected and heal nothing. At 60 m no pellet reaches
		// the target.
		foreach ((float distance, bool godMode, int hits) in new[] { (10f, true, 8), (60f, false, 0) })
		{
			(CharacterBody shooter, CharacterBody target) = Game.Spawn(BusterShotName, distance: distance);
			shooter.healthComponent.health = 50f;
			target.healthComponent.godMode = godMode;
			Game.Fire(shooter);
			Assert.Equal(hits, Game.Hits.Count);
			Assert.Equal(50f, shooter.healthComponent.health);
		}
	}

	[Fact]
	public void PhaseSlugChargesFiresAndRefundsItsCooldown()
	{
		(CharacterBody shooter, CharacterBody target) = Game.Spawn(PhaseSlugName);
		GenericSkill primary = shooter.skillLocator.primary;
		// While charging, the right gun mesh is hidden and the reload effect is shown.
		GameObject gun = shooter.transform.Find("GunMeshR").gameObject, reload = shooter.transform.Find("ReloadFXR").gameObject;
		Assert.True(primary.ExecuteIfReady());
		Assert.Equal(6f, primary.cooldownRemaining);
		var seen = new List<(bool gun, bool reload, int hits)>();
		for (int step = 0; step < 21; step++)
		{
			Time.Step();
			seen.Add((gun.activeSelf, reload.activeSelf, Game.Hits.Count));
		}
		// The gun stays hidden up to step 10, is back by step 13, and the shot lands only by step
		// 20.
		Assert.Equal((false, true, 0), seen[0]);
		Assert.Equal((false, true, 0), seen[10]);
		Assert.Equal((true, false, 0), seen[13]);
		Assert.Equal((true, false, 0), seen[18]);
		Assert.Equal((true, false, 1), seen[20]);
		var hit = Assert.Single(Game.Hits);
		Assert.Equal(("MuzzleRight", 40f), (hit.attack.muzzleName, hit.info.damage));
		// Fired at about 0.4 s: (6 - 0.4) / 1.75 is run off, then 1 s more.
		Assert.InRange(primary.cooldownRemaining, 5.6f - 5.6f / 1.75f - 1f - 0.05f, 5.6f - 5.6f / 1.75f - 1f + 0.05f);
		// The cooldown has not run out, so a second press fails. The loop below then waits it out
		// and fires again.
		Assert.False(primary.ExecuteIfReady());
		while (primary.cooldownRemaining > 0f) Time.Step();
		Game.Fire(shooter);
	}

	[Fact]
	public void PhaseSlugRefundsOnARejectedHitNotOnAMiss()
	{
		// A rejected hit still refunds: 5.6 − 5.6/1.75 − 1 = 1.4 remains. A miss leaves only
		// elapsed time run off, about 5.6.
		foreach ((bool godMode, bool aimAway, float remaining) in new[] { (true, false, 1.4f), (false, true, 5.6f) })
		{
			(CharacterBody shooter, CharacterBody target) = Game.Spawn(PhaseSlugName);
			target.healthComponent.godMode = godMode;
			if (aimAway) shooter.aimDirection = new Vector3(0f, 0f, -1f);
			Game.Fire(shooter);
			Assert.InRange(shooter.skillLocator.primary.cooldownRemaining, remaining - 0.1f, remaining);
		}
	}

	[Fact]
	public void PhaseSlugRestoresTheGunWhenInterrupted()
	{
		(CharacterBody shooter, _) = Game.Spawn(PhaseSlugName);
		Assert.True(shooter.skillLocator.primary.ExecuteIfReady());
		for (int step = 0; step < 5; step++) Time.Step();
		Assert.False(shooter.transform.Find("GunMeshR").gameObject.activeSelf);
		// Interrupting mid-charge must restore the gun, hide the effect, and fire nothing.
		shooter.GetComponent<EntityStateMachine>().SetNextStateToMain();
		Time.Step();
		Assert.True(shooter.transform.Find("GunMeshR").gameObject.activeSelf);
		Assert.False(shooter.transform.Find("ReloadFXR").gameObject.activeSelf);
		Assert.Empty(Game.Hits);
	}

	[Fact]
	public void SuccessiveActivationsAlternatePistols()
	{
		foreach (string skillName in new[] { TripleTapName, HeadshotName, BusterShotName })
		{
			(CharacterBody shooter, _) = Game.Spawn(skillName);
			var first = new List<string>();
			// Each press records only the first muzzle of that activation.
			for (int press = 0; press < 4; press++)
			{
				Game.Hits.Clear();
				Game.Fire(shooter);
				first.Add(Game.Muzzles[0]);
			}
			Assert.Equal(new[] { "MuzzleLeft", "MuzzleRight", "MuzzleLeft", "MuzzleRight" }, first);
			// The third press found step 2 and reset it, so the step stays within two pistols.
			Assert.Equal(2, ((SteppedSkillDef.InstanceData)shooter.skillLocator.primary.skillInstanceData).step);
		}
	}

	[Fact]
	public void TheSyncedStepGivesTheSameMuzzle()
	{
		foreach (string skillName in new[] { TripleTapName, HeadshotName, BusterShotName, PhaseSlugName })
		{
			(CharacterBody shooter, _) = Game.Spawn(skillName);
			// The state is built with step 1 and serialized, then a fresh instance is read from
			// those bytes, as another peer would receive it.
			Type type = shooter.skillLocator.primary.skillDef.activationState.stateType;
			var sent = (EntityState)Activator.CreateInstance(type);
			((SteppedSkillDef.IStepSetter)sent).SetStep(1);
			var writer = new NetworkWriter();
			sent.OnSerialize(writer);
			var received = (BaseSkillState)Activator.CreateInstance(type);
			received.OnDeserialize(new NetworkReader(writer.ToArray()));
			received.activatorSkillSlot = shooter.skillLocator.primary;
			shooter.GetComponent<EntityStateMachine>().SetNextState(received);
			// 25 steps give Phase Slug time to finish charging, so Muzzles[0] exists for every
			// skill.
			for (int step = 0; step < 25; step++) Time.Step();
			Assert.Equal("MuzzleRight", Game.Muzzles[0]);
		}
	}

	[Fact]
	public void BetterUIListsEachSkillsProcCoefficients()
	{
		// Both messages come from the console output captured while the plug-in loaded.
		Assert.Contains("better ui found", Game.Log);
		Assert.Contains("better ui setup complete", Game.Log);
		var listed = new[] { TripleTapName, HeadshotName, BusterShotName, PhaseSlugName }.Select(name => string.Join(", ", ProcCoefficientCatalog.skills[name].Select(info => $"{info.name} {info.procCoefficient}")));
		// Triple Tap lists its echo at 0.2 beside its bullet. Buster Shot's 0.2 matches the pellet
		// proc coefficient checked above.
		Assert.Equal(new[] { "Bullet 1, Echo 0.2", "Bullet 1", "Shotgun 0.2", "Bullet 1" }, listed);
	}
}
