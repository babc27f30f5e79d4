// Stand-in for the Unity engine (UnityEngine, UnityEngine.AddressableAssets, UnityEngine.Networking): only
// the objects, components, vector maths, assets, byte streams and fixed-step loop that the plug-in and the
// host example call. There is no renderer or physics; an asset bundle is a zip whose entry names are its
// assets, and loaded assets come from the stand-in game's content (RoR2.StandInGame).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null);
	}

	public class GameObject : Object
	{
		// The scene: every object made, in order; Time.Step runs the active ones.
		internal static readonly List<GameObject> all = new List<GameObject>();
		private readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			all.Add(this);
		}

		public bool activeSelf { get; private set; } = true;
		public Transform transform => (Transform)components[0];

		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>
		/// As in the engine, the component's Awake runs as soon as it is added.
		/// </summary>
		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
	}

	public class MonoBehaviour : Component
	{
		public virtual void FixedUpdate() { }
	}

	public class Transform : Component
	{
		public Vector3 position;
		private readonly List<Transform> children = new List<Transform>();

		public void SetParent(Transform parent) => parent.children.Add(this);
		public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public class Sprite : Object { }

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public float magnitude => (float)Math.Sqrt(Dot(this, this));
		public Vector3 normalized => magnitude > 0f ? this * (1f / magnitude) : this;

		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public class AssetBundle : Object
	{
		private List<string> assetNames;

		/// <summary>
		/// As in the engine, a missing file gives null.
		/// </summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) return null;
			using (var zip = new ZipArchive(File.OpenRead(path)))
			{
				return new AssetBundle { assetNames = zip.Entries.Select(entry => entry.FullName).ToList() };
			}
		}

		/// <summary>
		/// Gives a blank asset under a name the bundle holds, and null for any other name.
		/// </summary>
		public T LoadAsset<T>(string name) where T : Object, new() => assetNames.Contains(name) ? new T { name = name } : null;
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object => RoR2.StandInGame.assets.TryGetValue(path, out Object asset) ? asset as T : null;
	}

	public static class Time
	{
		public static float fixedDeltaTime = 0.02f;

		/// <summary>
		/// The engine's fixed-step loop: one call runs FixedUpdate on the behaviours of every active object.
		/// </summary>
		public static void Step()
		{
			foreach (GameObject gameObject in GameObject.all.ToArray())
			{
				if (!gameObject.activeSelf) continue;
				foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>()) behaviour.FixedUpdate();
			}
		}
	}
}

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object => new AsyncOperationHandle<T>(Resources.Load<T>(key));
	}

	public struct AsyncOperationHandle<T>
	{
		private readonly T result;

		public AsyncOperationHandle(T result) => this.result = result;

		public T WaitForCompletion() => result;
	}
}

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		private readonly List<byte> bytes = new List<byte>();

		public void Write(byte value) => bytes.Add(value);
		public byte[] ToArray() => bytes.ToArray();
	}

	public class NetworkReader
	{
		private readonly byte[] bytes;
		private int position;

		public NetworkReader(byte[] bytes) => this.bytes = bytes;

		public byte ReadByte() => bytes[position++];
	}
}
