// Stand-in for the game's entity states (EntityStates, EntityStates.Commando.CommandoWeapon): the state base
// classes that the skills derive from, and the stock Commando weapon states as far as the plug-in reads
// them. Animation, aim mode and recoil are no-ops; every body is simulated here, so each state has authority.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
	public enum InterruptPriority { Any, Skill, PrioritySkill }

	public struct SerializableEntityStateType
	{
		public SerializableEntityStateType(Type stateType) => this.stateType = stateType;

		public Type stateType { get; }
	}

	public class EntityState
	{
		public EntityStateMachine outer;
		public float fixedAge;

		public GameObject gameObject => outer.gameObject;
		public CharacterBody characterBody => gameObject.GetComponent<CharacterBody>();
		public bool isAuthority => true;

		public virtual void OnEnter() { }
		public virtual void OnExit() { }
		public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
		public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
		public virtual void OnSerialize(NetworkWriter writer) { }
		public virtual void OnDeserialize(NetworkReader reader) { }

		protected void PlayAnimation(string layerName, string animationStateName) { }
		protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) { }

		/// <summary>
		/// The body is its own model here, so the model's named children are the body's.
		/// </summary>
		protected Transform FindModelChild(string childName) => gameObject.transform.Find(childName);
	}

	public class Idle : EntityState { }

	public class BaseState : EntityState
	{
		public float attackSpeedStat, critStat, damageStat;

		public override void OnEnter()
		{
			attackSpeedStat = characterBody.attackSpeed;
			critStat = characterBody.crit;
			damageStat = characterBody.damage;
		}

		protected Ray GetAimRay() => new Ray(gameObject.transform.position, characterBody.aimDirection);
		protected void StartAimMode(Ray aimRay, float duration, bool snap) { }
		protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
	}

	public class BaseSkillState : BaseState
	{
		public GenericSkill activatorSkillSlot;

		/// <summary>
		/// Lets the slot's cooldown run, where it waited for the state to end.
		/// </summary>
		public override void OnExit() => activatorSkillSlot.rechargePaused = false;
	}
}

namespace EntityStates.Commando.CommandoWeapon
{
	/// <summary>
	/// The stock primary's state: it fires nothing here and ends on its first step.
	/// </summary>
	public class FirePistol2 : BaseSkillState
	{
		public static GameObject hitEffectPrefab = new GameObject("blank"), tracerEffectPrefab = new GameObject("blank"), muzzleEffectPrefab = new GameObject("blank");
		public static string firePistolSoundString = "";

		public override void FixedUpdate() => outer.SetNextStateToMain();
	}

	public class FireBarrage
	{
		public static GameObject hitEffectPrefab = new GameObject("blank"), effectPrefab = new GameObject("blank");
		public static string fireBarrageSoundString = "";
	}

	public class FireShotgun
	{
		public static string attackSoundString = "";
	}
}
