// Stand-in for the game's generated hook assembly (On.RoR2): adding a hook wraps the method's chain so far,
// so the last hook added runs first and orig leads on to the game's own code.
using System;

namespace On.RoR2
{
	public static class HealthComponent
	{
		public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
		public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

		internal static orig_TakeDamage chain = (self, damageInfo) => self.TakeDamageOwn(damageInfo);

		public static event hook_TakeDamage TakeDamage
		{
			add
			{
				orig_TakeDamage orig = chain;
				chain = (self, damageInfo) => value(orig, self, damageInfo);
			}
			remove => throw new NotSupportedException();
		}
	}

	public static class CharacterBody
	{
		public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
		public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

		internal static orig_RecalculateStats chain = self => self.RecalculateStatsOwn();

		public static event hook_RecalculateStats RecalculateStats
		{
			add
			{
				orig_RecalculateStats orig = chain;
				chain = self => value(orig, self);
			}
			remove => throw new NotSupportedException();
		}
	}
}
