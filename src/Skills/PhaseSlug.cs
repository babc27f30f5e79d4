/*
 * Weapon state for Phase Slug, a timed reload-and-fire sequence. On entry it plays the barrage
 * animations, hides the right gun mesh and shows a reload effect. Partway through, it restores the
 * gun and starts aiming, and at the end of its duration it fires one 400% damage bullet from the
 * right muzzle. The bullet is tagged with phaseSlugRefund so the TakeDamage hook can cut the
 * remaining cooldown on a hit.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates.Commando.CommandoWeapon;

namespace FlavoredCommando.Skills
{
	public class PhaseSlug : BaseSkillState, SteppedSkillDef.IStepSetter
	{
		public float baseDuration = 0.4f;
		public bool rightFire = true;
		public int fired = 0;
		public int fireIndex = 0;
		private float duration;
		private string muzzle = "Right";
		public static float ProcCoefficient = 1f;

		public GameObject hitEffectPrefab = Resources.Load<GameObject>("prefabs/effects/impacteffects/HitsparkCommandoFMJ");
		public GameObject tracerEffectPrefab = null;

		public override void OnEnter()
		{
			base.OnEnter();
			// At 1.0 attack speed the state lasts 0.4 s; the crossfade calls receive 2 × duration
			// (0.8 s) and blend over half the duration (0.2 s).
			this.duration = this.baseDuration / base.attackSpeedStat;
			fired = 0;
			base.PlayCrossfade("Gesture, Additive", "FireBarrage", "FireBarrage.playbackRate", 2f * duration, duration / 2);
			base.PlayCrossfade("Gesture, Override", "FireBarrage", "FireBarrage.playbackRate", 2f * duration, duration / 2);
			// The ?. calls skip models that lack these children.
			base.FindModelChild("GunMeshR")?.gameObject.SetActive(false);
			base.FindModelChild("ReloadFXR")?.gameObject.SetActive(true);
		}

		public override void OnExit()
		{
			// Restores the gun mesh and hides the effect even when the state is left before the
			// reveal step.
			base.FindModelChild("GunMeshR")?.gameObject.SetActive(true);
			base.FindModelChild("ReloadFXR")?.gameObject.SetActive(false);
			base.OnExit();
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// The two steps each run at most once, in order: the reveal at 62.5% of the duration,
			// then the shot at 100%. At 1.0 attack speed these fall at 0.25 s and 0.4 s. Both run
			// in the same tick if one tick passes both thresholds.
			if ((base.fixedAge >= 0.625f * duration) && (fired < 1))
			{
				var aimRay = base.GetAimRay();
				base.StartAimMode(aimRay, 2f + duration, false);
				base.FindModelChild("GunMeshR")?.gameObject.SetActive(true);
				base.FindModelChild("ReloadFXR")?.gameObject.SetActive(false);
				fired += 1;
			}
			if ((base.fixedAge >= 1f * duration) && (fired < 2))
			{
				Fire();
				fired += 1;
			}
			// This check comes after the shot, so the tick that reaches the full duration fires
			// before the state ends.
			if (base.fixedAge >= this.duration && base.isAuthority)
			{
				this.outer.SetNextStateToMain();
				return;
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Asks for PrioritySkill, a higher level than the other three skills use.
			return InterruptPriority.PrioritySkill;
		}

		public void SetStep(int i)
		{
			this.fireIndex = i;
			if (this.fireIndex > 1)
			{
				((SteppedSkillDef.InstanceData)base.activatorSkillSlot.skillInstanceData).step = 0;
				this.fireIndex = 0;
			}
		}

		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			writer.Write((byte)this.fireIndex);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			this.fireIndex = reader.ReadByte();
		}

		private void Fire()
		{
			var aimRay = base.GetAimRay();
			
			base.characterBody.isSprinting = false;

			muzzle = "Right";

			Util.PlaySound(FireShotgun.attackSoundString, base.gameObject);

			base.PlayAnimation("Gesture Additive, " + muzzle, "FirePistol, " + muzzle);
			base.PlayAnimation("Gesture Additive, " + muzzle, "FirePistol, " + muzzle);
			base.AddRecoil(-0.25f, 2.5f, -0.55f, 0.55f);
			if (Resources.Load<GameObject>("prefabs/effects/muzzleflashes/MuzzleFlashFMJ"))
			{
				EffectManager.SimpleMuzzleFlash(Resources.Load<GameObject>("prefabs/effects/muzzleflashes/MuzzleFlashFMJ"), base.gameObject, "Muzzle" + muzzle, false);
			}
			if (base.isAuthority)
			{
				BulletAttack bulletAttack = new BulletAttack
				{
					owner = base.gameObject,
					weapon = base.gameObject,
					origin = aimRay.origin,
					aimVector = aimRay.direction,
					minSpread = 0f,
					maxSpread = 0f,
					bulletCount = 1u,
					procCoefficient = ProcCoefficient,
					damage = base.characterBody.damage * 4,
					force = 2f,
					falloffModel = BulletAttack.FalloffModel.None,
					tracerEffectPrefab = tracerEffectPrefab,
					muzzleName = "Muzzle" + muzzle,
					hitEffectPrefab = hitEffectPrefab,
					isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
					HitEffectNormal = false,
					smartCollision = true,
					radius = 0.35f,
					damageType = DamageType.Generic
				};
				DamageAPI.AddModdedDamageType(bulletAttack, FlavoredCommando.phaseSlugRefund);
				bulletAttack.Fire();
				base.characterBody.AddSpreadBloom(0.3f);
			}
		}
	}
}
