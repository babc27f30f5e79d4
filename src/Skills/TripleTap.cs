/*
 * Weapon state for Triple Tap. It fires a burst of three 50% damage shots that alternate pistols
 * and are spaced by a fraction of the state's duration, then returns to the main state when the
 * duration ends. Attack speed shortens the state, with reduced effect above 1.5, and also changes
 * the spacing within the burst. Each landed hit can trigger an echo bullet from the plugin's
 * TakeDamage hook.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates.Commando.CommandoWeapon;

namespace FlavoredCommando.Skills
{
	public class TripleTap : BaseSkillState, SteppedSkillDef.IStepSetter
	{
		public float baseDuration = 0.45f;
		public bool rightFire = false;
		public int fired = 0;
		public int fireIndex = 0;
		private float duration;
		private float burstCycle;
		private string muzzle;
		/// <summary>
		/// Proc coefficient of the echo bullet, read by the damage hook and the BetterUI
		/// registration.
		/// </summary>
		public static float echoProcCoefficient = 0.2f;
		public static float ProcCoefficient = 1f;

		public GameObject hitEffectPrefab = FirePistol2.hitEffectPrefab;
		public GameObject tracerEffectPrefab = FirePistol2.tracerEffectPrefab;

		public override void OnEnter()
		{
			base.OnEnter();
			// Below 1.5 attack speed the duration divides by it directly; above 1.5, only 90% of
			// the excess counts. At 2.0: 0.45 / (1.5 + 0.5 × 0.9) = 0.45 / 1.95 ≈ 0.23 s.
			if (!(attackSpeedStat < 1.5)) this.duration = this.baseDuration / (1.5f + ((attackSpeedStat - 1.5f) * 0.9f));
			else this.duration = this.baseDuration / base.attackSpeedStat;
			
			// Shot spacing is duration / burstCycle. At 1.0 attack speed burstCycle is 4.5 and
			// shots go at 0, 0.1 and 0.2 s; at 2.0 it is 3.75, giving about 0, 0.062 and 0.123 s.
			burstCycle = 3f + (1.5f / attackSpeedStat);
			if (this.fireIndex == 0)
			{
				rightFire = false;
			}
			else
			{
				rightFire = true;
			}
			fired = 0;
		}

		public override void OnExit()
		{
			base.OnExit();
		}

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Fires at most one shot per tick; the n-th shot waits until n times the spacing has
            // passed.
            if ((base.fixedAge >= fired * this.duration/burstCycle) && (fired < 3))
            {
				Fire();
				fired += 1;
            }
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
			Util.PlaySound(FirePistol2.firePistolSoundString, base.gameObject);

			base.AddRecoil(-0.25f, 1.25f, -0.55f, 0.55f);
			if (FirePistol2.muzzleEffectPrefab)
			{
				EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, base.gameObject, "Muzzle" + muzzle, false);
			}
			if (base.isAuthority)
			{
                new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0.01f,
                    maxSpread = 0.2f + (base.characterBody.spreadBloomAngle/2f),
                    procCoefficient = ProcCoefficient,
                    damage = base.characterBody.damage * 0.5f,
                    force = 0f,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    tracerEffectPrefab = tracerEffectPrefab,
                    muzzleName = "Muzzle" + muzzle,
                    hitEffectPrefab = hitEffectPrefab,
                    isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                    HitEffectNormal = false,
                    smartCollision = true,
                    radius = 0.5f
                }.Fire();
				// Bloom per shot shrinks as attack speed shortens the state: 0.25 at 1.0 attack
				// speed, about 0.18 at 2.0.
				base.characterBody.AddSpreadBloom(0.1f + (0.15f * duration/baseDuration));
			}
			//selecting correct shot
			if (rightFire)
            {
				rightFire = false;
            }
			else
            {
				rightFire = true;
			}
		}
	}
}
