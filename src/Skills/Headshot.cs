/*
 * Weapon state for Headshot. On entry it fires a single 150% damage bullet from the side chosen by
 * the step index, and it ends after 0.3 seconds divided by attack speed. Spread grows with the
 * body's spread bloom, and each shot adds more bloom. The crit bonus and the 10 base crit floor
 * are applied by the plugin's hooks.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates.Commando.CommandoWeapon;

namespace FlavoredCommando.Skills
{
	public class Headshot : BaseSkillState, SteppedSkillDef.IStepSetter
	{
		public float baseDuration = 0.3f;
		public bool rightFire = false;
		public int fired = 0;
		public int fireIndex = 0;
		private float duration;
		private string muzzle;
		public static float ProcCoefficient = 1f;

		public GameObject hitEffectPrefab = FireBarrage.hitEffectPrefab;
		public GameObject tracerEffectPrefab = FirePistol2.tracerEffectPrefab;

		public override void OnEnter()
		{
			base.OnEnter();
			// At 2.0 attack speed the state lasts 0.15 s.
			this.duration = this.baseDuration / base.attackSpeedStat;
			// Step 0 uses the left pistol; other steps use the right.
			if (this.fireIndex == 0)
			{
				rightFire = false;
			}
			else
			{
				rightFire = true;
			}
			fired = 0;
			Fire();
			fired += 1;
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.fixedAge >= this.duration && base.isAuthority)
			{
				this.outer.SetNextStateToMain();
				return;
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
        {
			return InterruptPriority.Skill;
        }

		public void SetStep(int i)
		{
			this.fireIndex = i;
			// Any step above 1 wraps to 0 on both this state and the skill slot's step data, which
			// keeps the sides alternating.
			if (this.fireIndex > 1)
			{
				((SteppedSkillDef.InstanceData)base.activatorSkillSlot.skillInstanceData).step = 0;
				this.fireIndex = 0;
			}
		}

		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			// Sends the step so non-authority copies pick the same muzzle.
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
			// Aim mode is held for 2 seconds beyond the state's duration.
			base.StartAimMode(aimRay, 2f + duration, false);
			
			base.characterBody.isSprinting = false;

			if (rightFire)
            {
				muzzle = "Right";
			}
			else
            {
				muzzle = "Left";
			}
			base.PlayAnimation("Gesture Additive, " + muzzle, "FirePistol, " + muzzle);
			Util.PlaySound(FireBarrage.fireBarrageSoundString, base.gameObject);
			
			base.AddRecoil(-0.25f, 2f, -0.55f, 0.55f);
			if (FireBarrage.effectPrefab)
			{
				EffectManager.SimpleMuzzleFlash(FireBarrage.effectPrefab, base.gameObject, "Muzzle" + muzzle, false);
			}
			if (base.isAuthority)
			{
                new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = base.characterBody.spreadBloomAngle / 3.5f,
                    procCoefficient = ProcCoefficient,
                    damage = base.characterBody.damage * 1.5f,
                    force = 3f,
                    falloffModel = BulletAttack.FalloffModel.None,
                    tracerEffectPrefab = tracerEffectPrefab,
                    muzzleName = "Muzzle" + muzzle,
                    hitEffectPrefab = hitEffectPrefab,
                    isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                    HitEffectNormal = false,
                    smartCollision = true,
                    radius = 0.25f
                }.Fire();
				// Bloom is added after the shot, so it widens the next shot rather than this one.
				base.characterBody.AddSpreadBloom(0.15f);
			}
		}
	}
}
