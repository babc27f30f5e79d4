// Stand-in for R2API (R2API, R2API.Utils, R2API.ContentManagement): modded damage types that a bullet
// carries into the damage it deals, language tokens, content added by mods, and the network
// compatibility attribute.
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;

namespace R2API
{
	public static class DamageAPI
	{
		public enum ModdedDamageType { }

		private static int reserved;

		public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)(++reserved);
		public static void AddModdedDamageType(BulletAttack bulletAttack, ModdedDamageType moddedDamageType) => bulletAttack.moddedDamageTypes.Add(moddedDamageType);
		public static bool HasModdedDamageType(DamageInfo damageInfo, ModdedDamageType moddedDamageType) => damageInfo.moddedDamageTypes.Contains(moddedDamageType);
	}

	public static class LanguageAPI
	{
		public static void Add(string key, string value) => Language.english[key] = value;
	}
}

namespace R2API.ContentManagement
{
	public static class ContentAddition
	{
		public static readonly List<SkillDef> skillDefs = new List<SkillDef>();

		public static void AddSkillDef(SkillDef skillDef) => skillDefs.Add(skillDef);
	}
}

namespace R2API.Utils
{
	public enum CompatibilityLevel { EveryoneMustHaveMod }
	public enum VersionStrictness { EveryoneNeedSameModVersion }

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
	public class NetworkCompatibility : Attribute
	{
		public NetworkCompatibility(CompatibilityLevel compatibilityLevel, VersionStrictness versionStrictness) { }
	}
}
