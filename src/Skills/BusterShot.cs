/*
 * Weapon state for Buster Shot. On entry it fires one eight-pellet spread from the left or right
 * pistol, then returns the state machine to its main state once the attack-speed-scaled duration
 * passes. The step index from the SteppedSkillDef picks the side and is sent over the network so
 * other copies use the same muzzle. Only the authority fires the bullets, which carry the
 * busterShotHeal tag that the TakeDamage hook turns into healing.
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
	public class BusterShot : BaseSkillState, SteppedSkillDef.IStepSetter
	{
		public float baseDuration = 0.8f;
		public bool rightFire = false;
		public int fired = 0;
		public int fireIndex = 0;
		private float duration;
		private string muzzle;
		public static float ProcCoefficient = 0.2f;

		public GameObject hitEffectPrefab = FirePistol2.hitEffectPrefab;
		public GameObject tracerEffectPrefab = FirePistol2.tracerEffectPrefab;

		public override void OnEnter()
		{
			base.OnEnter();
			// Duration shrinks with attack speed: 0.8 s at 1.0 and 0.4 s at 2.0.
			this.duration = this.baseDuration / base.attackSpeedStat;
			// Step 0 fires the left pistol; any other step fires the right.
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
			// Only the authority ends the state.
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

		/// <summary>
		/// Steps above 1 reset the slot's step counter to 0 and fire left, so shots alternate
		/// between left and right.
		/// </summary>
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
			// Written as a single byte; OnDeserialize reads it back in the same order.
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
			
			base.AddRecoil(-2f, 2f, -2f, 2f);
			if (FireBarrage.effectPrefab)
			{
				EffectManager.SimpleMuzzleFlash(FireBarrage.effectPrefab, base.gameObject, "Muzzle" + muzzle, false);
			}
			if (base.isAuthority)
			{
				// Eight pellets at 30% damage each, with spread between 3 and 5, Buckshot falloff
				// and a 50 unit range.
				BulletAttack bulletAttack = new BulletAttack
				{
					owner = base.gameObject,
					weapon = base.gameObject,
					origin = aimRay.origin,
					aimVector = aimRay.direction,
					minSpread = 3f,
					maxSpread = 5f,
					bulletCount = 8U,
					procCoefficient = ProcCoefficient,
					damage = base.characterBody.damage * 0.3f,
					force = 2f,
					falloffModel = BulletAttack.FalloffModel.Buckshot,
					tracerEffectPrefab = tracerEffectPrefab,
					muzzleName = "Muzzle" + muzzle,
					hitEffectPrefab = hitEffectPrefab,
					isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
					HitEffectNormal = false,
					smartCollision = true,
					radius = 0.35f,
					maxDistance = 50f
				};
				DamageAPI.AddModdedDamageType(bulletAttack, FlavoredCommando.busterShotHeal);
				bulletAttack.Fire();
			}
		}
	}
}
