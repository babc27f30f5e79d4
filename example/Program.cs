// The host's part over the stand-in (stubs/): the mod loader loads the plug-in into the stand-in game, then a
// Commando body takes the chosen primary, fires it at a target dummy, and what happened is printed.
// Usage: SKILLNAME [--attack-speed X] [--crit X] [--distance M] [--invincible] [--presses N] [--betterui]
using System.Globalization;
using BepInEx;
using BepInEx.Bootstrap;
using BetterUI;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Finds the flag and parses the argument after it with the invariant culture; a flag that is
// absent or comes last gives the fallback, so "--crit 25" gives 25 and a bare "--crit" keeps the
// fallback.
float Option(string name, float fallback)
{
	int index = Array.IndexOf(args, name);
	return index >= 0 && index + 1 < args.Length ? float.Parse(args[index + 1], CultureInfo.InvariantCulture) : fallback;
}

// This is added before Load, so the entry is already in PluginInfos when Load adds each plug-in's
// component and its Awake runs.
if (args.Contains("--betterui")) Chainloader.PluginInfos["com.xoxfaby.BetterUI"] = new PluginInfo();
Chainloader.Load(typeof(FlavoredCommando.FlavoredCommando).Assembly);

// Every spawned Commando's primary slot shares this one family object, so its variants are exactly
// those a spawned body can be given.
SkillFamily family = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion().GetComponent<SkillLocator>().primary.skillFamily;
Console.WriteLine("Commando primaries:");
foreach (SkillFamily.Variant variant in family.variants)
{
	string name = variant.skillDef.skillName;
	string procCoefficients = ProcCoefficientCatalog.skills.TryGetValue(name, out var infos) ? string.Join(", ", infos.Select(info => $"{info.name} {info.procCoefficient}")) : "none listed";
	Console.WriteLine($"  {name}: {Language.GetString(variant.skillDef.skillNameToken)} (BetterUI proc coefficients: {procCoefficients})");
}

// With no arguments nothing matches, so the error below is printed and the exit code is 1.
SkillDef skillDef = family.variants.Select(variant => variant.skillDef).FirstOrDefault(def => args.Length > 0 && def.skillName == args[0]);
if (skillDef == null)
{
	Console.Error.WriteLine($"Unknown primary '{args.FirstOrDefault()}'; loaded: {string.Join(", ", family.variants.Select(variant => variant.skillDef.skillName))}");
	return 1;
}

CharacterBody shooter = StandInGame.SpawnCommando(default);
GenericSkill primary = shooter.skillLocator.primary;
// A def with fullRestockOnAssign, which is the default, refills the stock here, so the first press
// can fire.
primary.SetSkill(skillDef);
shooter.baseAttackSpeed = Option("--attack-speed", 1f);
shooter.baseCrit = Option("--crit", shooter.baseCrit);
// This runs the hook chain, so plug-in hooks apply on top of the base values just set.
shooter.RecalculateStats();
// Half health, so that heals show.
shooter.healthComponent.health = shooter.healthComponent.fullHealth / 2f;
// The shooter stands at the origin aiming along +z, so a target at z = distance lies on its line
// of fire.
CharacterBody target = StandInGame.SpawnCommando(new Vector3(0f, 0f, Option("--distance", 10f)));
target.healthComponent.godMode = args.Contains("--invincible");
Console.WriteLine($"Shooter: {Language.GetString(skillDef.skillNameToken)}, damage {shooter.damage}, attack speed {shooter.attackSpeed}, crit {shooter.crit}, armor {shooter.armor}; target at {target.transform.position.z} m{(target.healthComponent.godMode ? ", invincible" : "")}");

int steps = 0;
var hits = new List<(bool echo, string line)>();
// The hit time uses the current step count: a hit on step 3 prints as 0.06 s.
BulletAttack.onHit += (bulletAttack, damageInfo) =>
{
	bool echo = DamageAPI.HasModdedDamageType(damageInfo, FlavoredCommando.FlavoredCommando.tripleTapEcho);
	hits.Add((echo, $"  {steps * Time.fixedDeltaTime:0.00} s: hit for {damageInfo.damage:0.###}{(damageInfo.crit ? " (crit)" : "")}, proc {damageInfo.procCoefficient}, {(echo ? "echo" : "from " + bulletAttack.muzzleName)}{(damageInfo.rejected ? ", rejected" : "")}"));
};

EntityStateMachine weapon = shooter.GetComponent<EntityStateMachine>();
GameObject gunMesh = shooter.transform.Find("GunMeshR").gameObject;
for (int press = 1; press <= Option("--presses", 1f); press++)
{
	// This only queues the state; the state machine enters it on the next Time.Step.
	if (!primary.ExecuteIfReady())
	{
		Console.WriteLine($"Press {press}: refused, cooldown {primary.cooldownRemaining:0.###} s");
		continue;
	}
	Console.WriteLine($"Press {press}: activated, cooldown {primary.cooldownRemaining:0.###} s");
	steps = 0;
	do
	{
		bool gunShown = gunMesh.activeSelf;
		steps++;
		Time.Step();
		if (gunMesh.activeSelf != gunShown) Console.WriteLine($"  {steps * Time.fixedDeltaTime:0.00} s: right gun mesh {(gunMesh.activeSelf ? "shown" : "hidden")}");
		// An echo is dealt inside its bullet's hit, so it is printed after that bullet.
		foreach (var hit in hits.OrderBy(hit => hit.echo)) Console.WriteLine(hit.line);
		// Clearing keeps a hit from being printed again on a later step.
		hits.Clear();
	}
	while (!(weapon.state is Idle));
	Console.WriteLine($"  state ended after {steps * Time.fixedDeltaTime:0.00} s; target health {target.healthComponent.health:0.###}, shooter health {shooter.healthComponent.health:0.###}/{shooter.healthComponent.fullHealth}, cooldown {primary.cooldownRemaining:0.###} s");
}
return 0;
