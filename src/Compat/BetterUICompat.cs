/*
 * Registers the four primary skills with BetterUI's proc coefficient catalog under the SkillDefs'
 * skill names, reading the values from the skill states' static fields.
 */
using System.Collections.Generic;

namespace FlavoredCommando.Compat
{
	class BetterUICompat
    {
		public static void Setup()
        {
			// Triple Tap lists two entries: its own shot and the echo bullet that the damage hook
			// fires after a hit.
			BetterUI.ProcCoefficientCatalog.AddSkill("FlavoredCommandoPrimaryTripleTap", new List<BetterUI.ProcCoefficientCatalog.ProcCoefficientInfo>()
			{
				new BetterUI.ProcCoefficientCatalog.ProcCoefficientInfo()
				{
					name = "Bullet",
					procCoefficient = Skills.TripleTap.ProcCoefficient
				},
				new BetterUI.ProcCoefficientCatalog.ProcCoefficientInfo()
				{
					name = "Echo",
					procCoefficient = Skills.TripleTap.echoProcCoefficient
				}
			});
			BetterUI.ProcCoefficientCatalog.AddSkill("FlavoredCommandoPrimaryHeadshot", "Bullet", Skills.Headshot.ProcCoefficient);
			BetterUI.ProcCoefficientCatalog.AddSkill("FlavoredCommandoPrimaryBusterShot", "Shotgun", Skills.BusterShot.ProcCoefficient);
			BetterUI.ProcCoefficientCatalog.AddSkill("FlavoredCommandoPrimaryPhaseSlug", "Bullet", Skills.PhaseSlug.ProcCoefficient);
		}
	}
}
