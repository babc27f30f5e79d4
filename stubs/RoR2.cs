// Stand-in for the game (RoR2, RoR2.Skills) with the little content that the plug-in loads from it: bodies
// with stats, health, a weapon state machine and skill slots, bullets, damage and healing, and a factory
// for Commando bodies like the game's prefab. Left out: spread, falloff, armor's damage reduction, critical
// damage, effects, sounds, animation and networking. A bullet flies straight along its aim and hits the
// nearest other body ahead of it whose hurt sphere lies within its radius and reach.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using R2API;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
	public enum DamageType { Generic }

	public struct ProcChainMask { }

	public class CharacterMaster : MonoBehaviour { }

	public class CharacterBody : MonoBehaviour
	{
		public float baseDamage = 10f, baseCrit = 1f, baseArmor, baseAttackSpeed = 1f;
		public float damage, crit, armor, attackSpeed, spreadBloomAngle;
		public float radius = 1f;
		public bool isSprinting;
		public Vector3 aimDirection = Vector3.forward;
		public CharacterMaster master;

		public SkillLocator skillLocator => GetComponent<SkillLocator>();
		public HealthComponent healthComponent => GetComponent<HealthComponent>();
		public Vector3 corePosition => transform.position;

		public void RecalculateStats() => On.RoR2.CharacterBody.chain(this);

		/// <summary>
		/// The game's own part: each stat is its base value.
		/// </summary>
		internal void RecalculateStatsOwn()
		{
			damage = baseDamage;
			crit = baseCrit;
			armor = baseArmor;
			attackSpeed = baseAttackSpeed;
		}

		public void AddSpreadBloom(float value) => spreadBloomAngle += value;
	}

	public class HealthComponent : MonoBehaviour
	{
		public float fullHealth = 100f, health = 100f;
		public bool godMode;

		public CharacterBody body => GetComponent<CharacterBody>();

		public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.chain(this, damageInfo);

		/// <summary>
		/// The game's own part: an invincible body rejects the hit, any other loses the damage from its health.
		/// </summary>
		internal void TakeDamageOwn(DamageInfo damageInfo)
		{
			if (godMode) damageInfo.rejected = true;
			else health -= damageInfo.damage;
		}

		public void HealFraction(float fraction, ProcChainMask procChainMask) => health = Math.Min(fullHealth, health + fraction * fullHealth);
	}

	public class DamageInfo
	{
		public GameObject attacker;
		public float damage, procCoefficient;
		public bool crit, rejected;
		public Vector3 position;
		public DamageType damageType;
		internal readonly List<DamageAPI.ModdedDamageType> moddedDamageTypes = new List<DamageAPI.ModdedDamageType>();
	}

	public class BulletAttack
	{
		public enum FalloffModel { None, DefaultBullet, Buckshot }

		public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
		public Vector3 origin, aimVector;
		public float minSpread, maxSpread, procCoefficient, damage, force, radius, maxDistance = 1000f;
		public uint bulletCount = 1;
		public FalloffModel falloffModel;
		public string muzzleName;
		public bool isCrit, HitEffectNormal, smartCollision;
		public DamageType damageType;
		internal readonly List<DamageAPI.ModdedDamageType> moddedDamageTypes = new List<DamageAPI.ModdedDamageType>();

		/// <summary>
		/// Raised after each hit is dealt, for the host to tell what happened.
		/// </summary>
		public static event Action<BulletAttack, DamageInfo> onHit;

		public void Fire()
		{
			Vector3 direction = aimVector.normalized;
			HealthComponent target = null;
			Vector3 position = default;
			float nearest = float.MaxValue;
			foreach (GameObject gameObject in GameObject.all.Where(gameObject => gameObject.activeSelf && gameObject != owner))
			{
				CharacterBody body = gameObject.GetComponent<CharacterBody>();
				if (!body) continue;
				Vector3 center = body.corePosition;
				float along = Math.Min(maxDistance, Vector3.Dot(center - origin, direction));
				if (along < 0f || (center - (origin + direction * along)).magnitude > body.radius + radius || along >= nearest) continue;
				nearest = along;
				target = body.healthComponent;
				position = center + (origin - center).normalized * body.radius;
			}
			for (uint i = 0; target && i < bulletCount; i++)
			{
				var damageInfo = new DamageInfo { attacker = owner, damage = damage, crit = isCrit, procCoefficient = procCoefficient, position = position, damageType = damageType };
				damageInfo.moddedDamageTypes.AddRange(moddedDamageTypes);
				target.TakeDamage(damageInfo);
				onHit?.Invoke(this, damageInfo);
			}
		}
	}

	public static class Util
	{
		private static readonly System.Random random = new System.Random();

		public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => random.NextDouble() * 100.0 < percentChance;
		public static uint PlaySound(string soundString, GameObject gameObject) => 0;
	}

	public static class EffectManager
	{
		public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject gameObject, string muzzleName, bool transmit) { }
	}

	public static class ViewablesCatalog
	{
		public class Node
		{
			public Node(string name, bool isFolder, Node parent) { }
		}
	}

	public static class Language
	{
		internal static readonly Dictionary<string, string> english = new Dictionary<string, string>();

		public static string GetString(string token) => english.TryGetValue(token, out string text) ? text : token;
	}

	public class EntityStateMachine : MonoBehaviour
	{
		public string customName;
		private EntityState nextState;

		public EntityState state { get; private set; } = new Idle();

		public void SetNextState(EntityState newNextState) => nextState = newNextState;
		public void SetNextStateToMain() => SetNextState(new Idle());

		/// <summary>
		/// A pending state takes over first, then the state runs its step.
		/// </summary>
		public override void FixedUpdate()
		{
			if (nextState != null)
			{
				state.OnExit();
				state = nextState;
				nextState = null;
				state.outer = this;
				state.OnEnter();
			}
			state.FixedUpdate();
		}
	}

	public class SkillLocator : MonoBehaviour
	{
		public GenericSkill primary;

		public void DeductCooldownFromAllSkillsServer(float deduction)
		{
			foreach (GenericSkill skill in GetComponents<GenericSkill>()) skill.RunRecharge(deduction);
		}
	}

	public class GenericSkill : MonoBehaviour
	{
		public SkillFamily skillFamily;
		public int stock;
		public float rechargeStopwatch;
		// Held while an activation whose cooldown begins when it ends is running.
		internal bool rechargePaused;

		public SkillDef skillDef { get; private set; }
		public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }
		public string skillNameToken => skillDef.skillNameToken;
		public float cooldownRemaining => stock < skillDef.baseMaxStock ? Math.Max(0f, skillDef.baseRechargeInterval - rechargeStopwatch) : 0f;

		/// <summary>
		/// The loadout's choice of variant for this slot.
		/// </summary>
		public void SetSkill(SkillDef newSkillDef)
		{
			skillDef = newSkillDef;
			skillInstanceData = skillDef.OnAssigned(this);
			if (skillDef.fullRestockOnAssign) stock = skillDef.baseMaxStock;
		}

		public void RunRecharge(float dt)
		{
			if (stock >= skillDef.baseMaxStock) return;
			rechargeStopwatch += dt;
			if (rechargeStopwatch >= skillDef.baseRechargeInterval)
			{
				stock = Math.Min(skillDef.baseMaxStock, stock + skillDef.rechargeStock);
				rechargeStopwatch = 0f;
			}
		}

		public override void FixedUpdate()
		{
			if (!rechargePaused) RunRecharge(Time.fixedDeltaTime);
		}

		/// <summary>
		/// A press of the skill's key: with stock, and when the running state may be interrupted, the def's
		/// state goes to its state machine.
		/// </summary>
		public bool ExecuteIfReady()
		{
			EntityStateMachine stateMachine = GetComponents<EntityStateMachine>().First(machine => machine.customName == skillDef.activationStateMachineName);
			if (stock < skillDef.requiredStock || skillDef.interruptPriority < stateMachine.state.GetMinimumInterruptPriority()) return false;
			var state = (EntityState)Activator.CreateInstance(skillDef.activationState.stateType);
			if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
			skillDef.OnExecute(this, state);
			stock -= skillDef.stockToConsume;
			rechargePaused = skillDef.beginSkillCooldownOnSkillEnd;
			stateMachine.SetNextState(state);
			return true;
		}
	}

	/// <summary>
	/// The stand-in game's content: the assets loaded by path, and Commando bodies built like its prefab.
	/// </summary>
	public static class StandInGame
	{
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		private static readonly SkillFamily commandoPrimary = ScriptableObject.CreateInstance<SkillFamily>();

		static StandInGame()
		{
			SkillDef pistol = ScriptableObject.CreateInstance<SkillDef>();
			pistol.name = pistol.skillName = "StandInCommandoPistol";
			pistol.skillNameToken = "STANDIN_COMMANDO_PRIMARY_NAME";
			pistol.activationState = new SerializableEntityStateType(typeof(FirePistol2));
			pistol.activationStateMachineName = "Weapon";
			Language.english[pistol.skillNameToken] = "Stock Pistol";
			commandoPrimary.variants = new[] { new SkillFamily.Variant { skillDef = pistol } };

			GameObject prefab = SpawnCommando(default).gameObject;
			prefab.SetActive(false);
			assets["RoR2/Base/Commando/CommandoBody.prefab"] = prefab;
			assets["skilldefs/toolbotbody/toolbotbodyswap"] = new SkillDef { icon = new Sprite { name = "blank" } };
			assets["prefabs/effects/impacteffects/HitsparkCommandoFMJ"] = new GameObject("blank");
			assets["prefabs/effects/muzzleflashes/MuzzleFlashFMJ"] = new GameObject("blank");
		}

		/// <summary>
		/// A Commando body at the position, aiming along +z, with the primary family's first variant.
		/// </summary>
		public static CharacterBody SpawnCommando(Vector3 position)
		{
			var gameObject = new GameObject("CommandoBody");
			gameObject.transform.position = position;
			new GameObject("GunMeshR").transform.SetParent(gameObject.transform);
			var reload = new GameObject("ReloadFXR");
			reload.SetActive(false);
			reload.transform.SetParent(gameObject.transform);
			gameObject.AddComponent<EntityStateMachine>().customName = "Weapon";
			GenericSkill primary = gameObject.AddComponent<GenericSkill>();
			primary.skillFamily = commandoPrimary;
			primary.SetSkill(commandoPrimary.variants[0].skillDef);
			gameObject.AddComponent<SkillLocator>().primary = primary;
			gameObject.AddComponent<HealthComponent>();
			CharacterBody body = gameObject.AddComponent<CharacterBody>();
			body.RecalculateStats();
			return body;
		}
	}
}

namespace RoR2.Skills
{
	public class SkillDef : ScriptableObject
	{
		public class BaseSkillInstanceData { }

		public SerializableEntityStateType activationState;
		public string activationStateMachineName, skillName, skillNameToken, skillDescriptionToken;
		public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
		public float baseRechargeInterval;
		public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, cancelSprintingOnActivation, fullRestockOnAssign = true, isCombatSkill, mustKeyPress;
		public InterruptPriority interruptPriority;
		public Sprite icon;

		public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
		public virtual void OnExecute(GenericSkill skillSlot, EntityState state) { }
	}

	public class SteppedSkillDef : SkillDef
	{
		public interface IStepSetter
		{
			void SetStep(int i);
		}

		public class InstanceData : BaseSkillInstanceData
		{
			public int step;
		}

		public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

		/// <summary>
		/// The state is handed the slot's step, then the step moves on by one.
		/// </summary>
		public override void OnExecute(GenericSkill skillSlot, EntityState state)
		{
			var instanceData = (InstanceData)skillSlot.skillInstanceData;
			(state as IStepSetter)?.SetStep(instanceData.step);
			instanceData.step++;
		}
	}

	public class SkillFamily : ScriptableObject
	{
		public struct Variant
		{
			public SkillDef skillDef;
			public string unlockableName;
			public ViewablesCatalog.Node viewableNode;
		}

		public Variant[] variants;
	}
}
