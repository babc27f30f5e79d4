// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Logging, BepInEx.Bootstrap): the plug-in attributes,
// the plug-in base class that gets its Info and Logger when it is created, a log source that prints to the
// console, and a chain loader that loads an assembly's plug-ins and lists what is loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string guid, string name, string version)
		{
			GUID = guid;
			Name = name;
		}

		public string GUID { get; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute
	{
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

		public BepInDependency(string dependencyGUID, DependencyFlags flags = DependencyFlags.HardDependency) { }
	}

	public class PluginInfo
	{
		public string Location { get; set; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		/// <summary>
		/// As the loader does, the plug-in's own attribute names its log, and its assembly gives its location.
		/// </summary>
		protected BaseUnityPlugin()
		{
			Info = new PluginInfo { Location = GetType().Assembly.Location };
			Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
		}

		public PluginInfo Info { get; }
		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;

		public ManualLogSource(string sourceName) => this.sourceName = sourceName;

		private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");

		public void LogDebug(object data) => Log("Debug", data);
		public void LogError(object data) => Log("Error", data);
		public void LogFatal(object data) => Log("Fatal", data);
		public void LogInfo(object data) => Log("Info", data);
		public void LogMessage(object data) => Log("Message", data);
		public void LogWarning(object data) => Log("Warning", data);
	}
}

namespace BepInEx.Bootstrap
{
	public static class Chainloader
	{
		/// <summary>
		/// The loaded plug-ins by GUID; the host adds those it has installed beside the ones loaded here.
		/// </summary>
		public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

		/// <summary>
		/// Creates each plug-in class of the assembly on a game object of its own, which runs its Awake.
		/// </summary>
		public static void Load(Assembly assembly)
		{
			foreach (Type type in assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin))))
			{
				var plugin = (BaseUnityPlugin)new GameObject(type.Name).AddComponent(type);
				PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID] = plugin.Info;
			}
		}
	}
}
