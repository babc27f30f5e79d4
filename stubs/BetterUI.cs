// Stand-in for the BetterUI mod's proc coefficient catalog: it keeps what each skill lists, by skill name,
// for the host to read back as BetterUI shows it in a skill's tooltip.
using System.Collections.Generic;

namespace BetterUI
{
	public static class ProcCoefficientCatalog
	{
		public class ProcCoefficientInfo
		{
			public string name;
			public float procCoefficient;
		}

		public static readonly Dictionary<string, List<ProcCoefficientInfo>> skills = new Dictionary<string, List<ProcCoefficientInfo>>();

		public static void AddSkill(string skill, List<ProcCoefficientInfo> procCoefficientInfos) => skills[skill] = procCoefficientInfos;

		public static void AddSkill(string skill, string name, float procCoefficient)
		{
			AddSkill(skill, new List<ProcCoefficientInfo> { new ProcCoefficientInfo { name = name, procCoefficient = procCoefficient } });
		}
	}
}
