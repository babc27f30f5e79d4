using BepInEx;
using BepInEx.Bootstrap;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The plug-in as the stand-in mod loader loads it, once per process as in the game, with BetterUI installed.
/// </summary>
static class Game
{
	public static readonly string Log;
	public static readonly List<(BulletAttack attack, DamageInfo info)> Hits = new();
	static int lanes;

	static Game()
	{
		Chainloader.PluginInfos["com.xoxfaby.BetterUI"] = new PluginInfo();
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		Chainloader.Load(typeof(FlavoredCommando.FlavoredCommando).Assembly);
		Console.SetOut(console);
		Log = log.ToString();
		BulletAttack.onHit += (attack, info) => Hits.Add((attack, info));
	}

	public static SkillFamily Family => Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion().GetComponent<SkillLocator>().primary.skillFamily;

	/// <summary>
	/// A shooter with the primary and stats recalculated, and a target dummy ahead of it, on a lane of their own.
	/// </summary>
	public static (CharacterBody shooter, CharacterBody target) Spawn(string skillName, float baseCrit = 1f, float attackSpeed = 1f, float distance = 10f)
	{
		Hits.Clear();
		var origin = new Vector3(10f * ++lanes, 0f, 0f);
		CharacterBody shooter = StandInGame.SpawnCommando(origin);
		shooter.skillLocator.primary.SetSkill(Family.variants.Single(variant => variant.skillDef.skillName == skillName).skillDef);
		shooter.baseCrit = baseCrit;
		shooter.baseAttackSpeed = attackSpeed;
		shooter.RecalculateStats();
		return (shooter, StandInGame.SpawnCommando(origin + new Vector3(0f, 0f, distance)));
	}

	/// <summary>
	/// Presses the primary, then steps until the weapon is idle again; gives the seconds that took.
	/// </summary>
	public static float Fire(CharacterBody shooter)
	{
		Assert.True(shooter.skillLocator.primary.ExecuteIfReady());
		int steps = 0;
		do
		{
			Time.Step();
			steps++;
		}
		while (!(shooter.GetComponent<EntityStateMachine>().state is Idle));
		return steps * Time.fixedDeltaTime;
	}

	public static string[] Muzzles => Hits.Select(hit => hit.attack.muzzleName).Where(muzzle => muzzle != null).ToArray();
}
