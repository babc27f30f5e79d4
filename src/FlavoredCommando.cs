/*
 * Adds four primary skills to the Commando body's primary skill family and implements their side
 * effects in two global hooks. Awake sets up logging and assets, reserves three modded damage
 * types, and builds and registers a SteppedSkillDef for each skill state. It then adds display
 * text, installs the hooks and, when BetterUI is loaded, registers proc coefficient entries. The
 * skill states tag their bullets with the reserved damage types for the TakeDamage hook to find.
 * Both hooks recognise a body's chosen skill by its primary slot's name token, so those strings
 * must match the tokens passed to NewSkillDef.
 */
using BepInEx;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using R2API;
using R2API.ContentManagement;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace FlavoredCommando
{
	[BepInDependency("com.bepis.r2api")]
	[BepInDependency("com.xoxfaby.BetterUI", BepInDependency.DependencyFlags.SoftDependency)]
	[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
	[BepInPlugin(PluginGUID, PluginName, PluginVersion)]

	public class FlavoredCommando : BaseUnityPlugin
	{
		/// <summary>
		/// Built from author and name, giving "PeltaVia.FlavoredCommando".
		/// </summary>
		public const string PluginGUID = PluginAuthor + "." + PluginName;
		public const string PluginAuthor = "PeltaVia";
		public const string PluginName = "FlavoredCommando";
		public const string PluginVersion = "0.4.0";

		public static BepInEx.PluginInfo PInfo { get; private set; }

		/// <summary>
		/// Tags that the skill states attach to their bullets and that HealthComponent_TakeDamage
		/// checks; tripleTapEcho marks the follow-up bullet so it cannot echo again.
		/// </summary>
		public static DamageAPI.ModdedDamageType tripleTapEcho;
		public static DamageAPI.ModdedDamageType busterShotHeal;
		public static DamageAPI.ModdedDamageType phaseSlugRefund;
		
		public void Awake()
        {
			// Log must be initialised before any logging, and PInfo must be set before
			// PopulateAssets, which builds its file path from it.
			Log.Init(Logger);
			PInfo = Info;

			Assets.PopulateAssets();

			tripleTapEcho = DamageAPI.ReserveDamageType();
			busterShotHeal = DamageAPI.ReserveDamageType();
			phaseSlugRefund = DamageAPI.ReserveDamageType();

			//skills
			GameObject commandoBodyPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();
			SkillLocator skillLocator = commandoBodyPrefab.GetComponent<SkillLocator>();

			SkillFamily skillFamily = skillLocator.primary.skillFamily;

			SkillDef tripleTapSkillDef = NewSkillDef(new SerializableEntityStateType(typeof(Skills.TripleTap)),
				Assets.tripleTapIcon, "FLAVORED_COMMANDO_PRIMARY_TRIPLETAP_DESCRIPTION", "FlavoredCommandoPrimaryTripleTap", "FLAVORED_COMMANDO_PRIMARY_TRIPLETAP_NAME");

			// Variants are appended in call order, so Triple Tap, Headshot, Buster Shot and Phase
			// Slug follow the existing primaries.
			AddSkill(tripleTapSkillDef, skillFamily);

			SkillDef headshotSkillDef = NewSkillDef(new SerializableEntityStateType(typeof(Skills.Headshot)),
				Resources.Load<SkillDef>("skilldefs/toolbotbody/toolbotbodyswap").icon, "FLAVORED_COMMANDO_PRIMARY_HEADSHOT_DESCRIPTION", "FlavoredCommandoPrimaryHeadshot", "FLAVORED_COMMANDO_PRIMARY_HEADSHOT_NAME");

			AddSkill(headshotSkillDef, skillFamily);

			SkillDef busterShotSkillDef = NewSkillDef(new SerializableEntityStateType(typeof(Skills.BusterShot)),
				Resources.Load<SkillDef>("skilldefs/toolbotbody/toolbotbodyswap").icon, "FLAVORED_COMMANDO_PRIMARY_BUSTERSHOT_DESCRIPTION", "FlavoredCommandoPrimaryBusterShot", "FLAVORED_COMMANDO_PRIMARY_BUSTERSHOT_NAME");

			AddSkill(busterShotSkillDef, skillFamily);

			SkillDef phaseSlugSkillDef = NewSkillDef(new SerializableEntityStateType(typeof(Skills.PhaseSlug)),
				Resources.Load<SkillDef>("skilldefs/toolbotbody/toolbotbodyswap").icon, "FLAVORED_COMMANDO_PRIMARY_PHASESLUG_DESCRIPTION", "FlavoredCommandoPrimaryPhaseSlug", "FLAVORED_COMMANDO_PRIMARY_PHASESLUG_NAME");
			// Phase Slug overrides the shared defaults: a 6 second cooldown that starts on
			// activation, a fresh key press for each shot, and Skill interrupt priority.
			phaseSlugSkillDef.baseRechargeInterval = 6f;
			phaseSlugSkillDef.beginSkillCooldownOnSkillEnd = false;
			phaseSlugSkillDef.interruptPriority = InterruptPriority.Skill;
			phaseSlugSkillDef.mustKeyPress = true;

			AddSkill(phaseSlugSkillDef, skillFamily);

			AddTokens();

			SetupHooks();

			DoCompat();

			Log.LogInfo("Awake done.");
		}

		/// <summary>
		/// Shared defaults are one stock, no cooldown, a full restock on assign and the Weapon
		/// state machine; the skill stops sprinting but sprinting does not cancel it. A
		/// SteppedSkillDef is used so the state's SetStep receives a step index, which the states
		/// wrap to 0 or 1 to choose a pistol.
		/// </summary>
		private SkillDef NewSkillDef(SerializableEntityStateType entityState, Sprite icon, string descriptionToken, string name, string nameToken)
        {
			SkillDef skillDef = ScriptableObject.CreateInstance<SteppedSkillDef>();
			skillDef.activationState = entityState;
			skillDef.activationStateMachineName = "Weapon";
			skillDef.baseMaxStock = 1;
			skillDef.baseRechargeInterval = 0f;
			skillDef.beginSkillCooldownOnSkillEnd = true;
			skillDef.canceledFromSprinting = false;
			skillDef.cancelSprintingOnActivation = true;
			skillDef.fullRestockOnAssign = true;
			skillDef.interruptPriority = InterruptPriority.Any;
			skillDef.isCombatSkill = true;
			skillDef.mustKeyPress = false;
			skillDef.rechargeStock = 1;
			skillDef.requiredStock = 1;
			skillDef.stockToConsume = 1;
			skillDef.icon = icon;
			skillDef.skillDescriptionToken = descriptionToken;
			skillDef.skillName = name;
			skillDef.skillNameToken = nameToken;
			return skillDef;
		}

		private void AddSkill(SkillDef skillDef, SkillFamily skillFamily)
        {
			if (skillDef.name != skillDef.skillName)
			{
				skillDef.name = skillDef.skillName;
			}
			ContentAddition.AddSkillDef(skillDef);

			// Grows the variants array by one and puts the new variant last, with an empty
			// unlockable name.
			Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
			skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant { skillDef = skillDef, unlockableName = "", viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null) };
		}

		private void AddTokens()
		{
			LanguageAPI.Add("FLAVORED_COMMANDO_PRIMARY_TRIPLETAP_NAME", "Triple Tap");
			LanguageAPI.Add("FLAVORED_COMMANDO_PRIMARY_TRIPLETAP_DESCRIPTION", "Even more rapidly shoot an enemy for <style=cIsDamage>50% damage</style>. Attacks deal an additional <style=cIsDamage>10% base damage</style>.");
			LanguageAPI.Add("FLAVORED_COMMANDO_PRIMARY_HEADSHOT_NAME", "Headshot");
			LanguageAPI.Add("FLAVORED_COMMANDO_PRIMARY_HEADSHOT_DESCRIPTION", "Fire a precise shot for <style=cIsDamage>150% damage</style>. <style=cIsDamage>Critical Strikes</style> gain <style=cIsDamage>damage</style> with <style=cIsDamage>chance</style>. Increase <style=cIsDamage>base Critical Strike Chance</style> to <style=cIsDamage>10%</style>.");
			LanguageAPI.Add("FLAVORED_COMMANDO_PRIMARY_BUSTERSHOT_NAME", "Buster Shot");
			LanguageAPI.Add("FLAVORED_COMMANDO_PRIMARY_BUSTERSHOT_DESCRIPTION", "Blast enemies for <style=cIsDamage>8x30% damage</style>, additionally <style=cIsHealing>healing 1% max health</style> for every pellet hit. Increase <style=cIsUtility>base armor</style> to <style=cIsUtility>12</style>.");
			LanguageAPI.Add("FLAVORED_COMMANDO_PRIMARY_PHASESLUG_NAME", "Phase Slug");
			LanguageAPI.Add("FLAVORED_COMMANDO_PRIMARY_PHASESLUG_DESCRIPTION", "Fire a devastating bullet for <style=cIsDamage>400% damage</style>. Successful hits significantly <style=cIsUtility>reduce</style> cooldown, and <style=cIsUtility>reduce all cooldowns by 1s.</style>");
		}

		private void SetupHooks()
        {
			On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
			On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
		}

		private void DoCompat()
        {
			if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.xoxfaby.BetterUI"))
            {
				Log.LogInfo("better ui found");
				Compat.BetterUICompat.Setup();
				Log.LogInfo("better ui setup complete");
            }

		}

		/// <summary>
		/// Raises base stats before the original recalculation so the totals include them, and
		/// never lowers a higher value: Headshot lifts baseCrit to 10 and Buster Shot lifts
		/// baseArmor to 12. A base crit of 1 becomes 10; a base crit of 15 stays 15.
		/// </summary>
		private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
		{
			if (self.skillLocator)
			{
				if (self.skillLocator.primary)
				{
					if (self.skillLocator.primary.skillNameToken == "FLAVORED_COMMANDO_PRIMARY_HEADSHOT_NAME")
                    {
						if (self.baseCrit < 10f) self.baseCrit = 10f;
					}
					if (self.skillLocator.primary.skillNameToken == "FLAVORED_COMMANDO_PRIMARY_BUSTERSHOT_NAME")
					{
						if (self.baseArmor < 12f) self.baseArmor = 12f;
					}
				}
            }
			orig(self);
		}

		/// <summary>
		/// Before the original runs, a Headshot crit is scaled up and a Triple Tap hit is marked
		/// for an echo. Afterwards, unless the hit was rejected, the echo fires and Buster Shot
		/// pellets heal the attacker. Phase Slug hits refund cooldown whether or not they were
		/// rejected.
		/// </summary>
		private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo info)
        {
			bool doEffect = false;
			CharacterBody attackerBody = null;
			if (info.attacker)
			{
				if (info.attacker.GetComponent<CharacterBody>())
				{
					attackerBody = info.attacker.GetComponent<CharacterBody>();
				}
				if (attackerBody != null && attackerBody.skillLocator)
				{
					if (attackerBody.skillLocator.primary)
					{
						// Hits that are already echoes are skipped as triggers, so an echo cannot
						// spawn another.
						if (attackerBody.skillLocator.primary.skillNameToken == "FLAVORED_COMMANDO_PRIMARY_TRIPLETAP_NAME" && !DamageAPI.HasModdedDamageType(info, tripleTapEcho))
						{
							doEffect = true;
						}
						if (attackerBody.skillLocator.primary.skillNameToken == "FLAVORED_COMMANDO_PRIMARY_HEADSHOT_NAME")
						{
							if (info.crit)
							{
								// Crit damage grows by the crit chance divided by 200: a 50% crit
								// chance multiplies the hit by 1.25, and 100% multiplies it by
								// 1.5.
								info.damage *= 1 + (attackerBody.crit / 200);
							}
						}
					}
				}
			}
			orig(self, info);
			if (!info.rejected)
			{
				if (doEffect)
				{
					if (self.body)
					{
						// Hits with zero proc coefficient make no echo. Echo damage is 10% of the
						// attacker's damage times the hit's proc coefficient, so 20 damage with
						// proc 1.0 gives 2.
						if (info.procCoefficient > 0f)
						{
							// A 0.1 unit bullet from the hit point toward the victim's core
							// carries the extra damage; it never crits.
							BulletAttack bulletAttack = new BulletAttack
							{
								owner = info.attacker,
								origin = info.position,
								aimVector = self.body.corePosition - info.position,
								bulletCount = 1,
								procCoefficient = Skills.TripleTap.echoProcCoefficient,
								damage = 0.1f * attackerBody.damage * info.procCoefficient,
								force = 0f,
								falloffModel = BulletAttack.FalloffModel.None,
								isCrit = false,
								smartCollision = true,
								radius = 0.1f,
								maxDistance = 0.1f,
								damageType = DamageType.Generic,
								
							};
							DamageAPI.AddModdedDamageType(bulletAttack, tripleTapEcho);
							bulletAttack.Fire();
						}
					}
				}
				if (DamageAPI.HasModdedDamageType(info, busterShotHeal))
                {
					// Each landed pellet heals 1% of max health, so all eight hitting heal 8%.
					info.attacker.GetComponent<HealthComponent>().HealFraction(0.01f, default);
				}
			}
			if (DamageAPI.HasModdedDamageType(info, phaseSlugRefund))
			{
				// Passes the remaining primary cooldown divided by 1.75 to RunRecharge, then takes
				// 1 second off every skill; with 6 seconds remaining, about 3.43 is passed.
				attackerBody.skillLocator.primary.RunRecharge(attackerBody.skillLocator.primary.cooldownRemaining / 1.75f);
				attackerBody.skillLocator.DeductCooldownFromAllSkillsServer(1f);
			}
		}

	}
}
