// Stand-in for the Unity engine (namespace UnityEngine): only the types and members that src/
// calls, doing what the engine does for them. The player loop and its console screen are in
// PlayerLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		/// <summary>
		/// Clones the object and its children under parent; references inside the clone, button
		/// listeners included, point at the clone's own parts.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Transform parent)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var clone = Clone(original, map);
			foreach (var component in map.Values.OfType<Component>().Where(c => c is not Transform))
				for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var value = field.GetValue(component);
						if (value != null && map.TryGetValue(value, out var own)) field.SetValue(component, own);
						else if (value is Events.UnityEvent unityEvent) field.SetValue(component, unityEvent.Retarget(map));
					}
			clone.transform.parent = parent;
			return clone;
		}

		static GameObject Clone(GameObject original, Dictionary<object, object> map)
		{
			var clone = new GameObject(original.name);
			map[original] = clone;
			map[original.transform] = clone.transform;
			foreach (var component in original.components.Skip(1))
			{
				var copy = (Component)component.MemberwiseClone();
				copy.gameObject = clone;
				if (copy is MonoBehaviour behaviour) behaviour.coroutines = new List<Coroutine>();
				clone.components.Add(copy);
				map[component] = copy;
			}
			foreach (Transform child in original.transform) Clone(child.gameObject, map).transform.parent = clone.transform;
			return clone;
		}

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void Destroy(Object obj) => PlayerLoop.destroyed.Add(obj);
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
		}

		public Transform transform => (Transform)components[0];

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		Component AddComponent(Type type)
		{
			foreach (var required in type.GetCustomAttributes<RequireComponent>())
				if (!components.Any(required.type.IsInstanceOfType)) AddComponent(required.type);
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive) =>
			components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		internal bool awake, started;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	public class MonoBehaviour : Component
	{
		internal List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>The first step runs here; the player loop runs the next ones, a frame each.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(routine);
			coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}
	}

	/// <summary>
	/// Yields null, an AsyncOperation, a CustomYieldInstruction, a Coroutine or an IEnumerator,
	/// which runs nested before the one that yielded it goes on.
	/// </summary>
	public sealed class Coroutine
	{
		readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
		internal readonly int startFrame = PlayerLoop.frameCount;
		object waitingFor;
		internal bool done;

		internal Coroutine(IEnumerator routine) => routines.Push(routine);

		internal void Step()
		{
			if (waitingFor is AsyncOperation { isDone: false } || waitingFor is CustomYieldInstruction { keepWaiting: true } || waitingFor is Coroutine { done: false }) return;
			try
			{
				while (routines.Count > 0)
				{
					if (!routines.Peek().MoveNext())
					{
						routines.Pop();
						continue;
					}
					waitingFor = routines.Peek().Current;
					if (waitingFor is not IEnumerator nested) return;
					routines.Push(nested);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			routines.Clear();
			done = true;
		}
	}

	public class AsyncOperation
	{
		internal Task task;
		public bool isDone => task.IsCompleted;
	}

	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public static class Mathf
	{
		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white => new Color(1, 1, 1);
		public static Color red => new Color(1, 0, 0);
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("[avertissement] " + message);
		public static void LogError(object message) => Console.WriteLine("[erreur] " + message);
	}

	public static class Application
	{
		internal static bool quitRequested;

		/// <summary>Ends the player loop after the current frame; the caller goes on.</summary>
		public static void Quit() => quitRequested = true;
	}

	public static class JsonUtility
	{
		/// <summary>
		/// Newtonsoft here also reads and writes public properties and top-level arrays, which
		/// Unity's JsonUtility ignores or rejects.
		/// </summary>
		public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
		public static string ToJson(object obj, bool prettyPrint) => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None);
	}

	public static class Resources
	{
		/// <summary>The images in Resources/PATH beside the program, named by file name.</summary>
		public static T[] LoadAll<T>(string path) where T : Object, new()
		{
			var folder = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (!Directory.Exists(folder)) return Array.Empty<T>();
			// Each object carries only the file name and no image data, unlike Unity, which loads
			// the asset itself from a Resources folder of the project.
			return Directory.GetFiles(folder, "*.png").Select(file => new T { name = Path.GetFileNameWithoutExtension(file) }).ToArray();
		}
	}

	public class Sprite : Object
	{
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat { RGB24, RGBA32 }

	public class Texture2D : Texture
	{
		// RGBA bytes, top row first as in a PNG file.
		internal readonly byte[] pixels;

		/// <summary>
		/// The format and mip flag are ignored in this stub: it always keeps four bytes a pixel and
		/// no mipmaps, where Unity allocates by the format and builds mipmaps when mipChain is
		/// true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width;
			this.height = height;
			pixels = new byte[width * height * 4];
		}

		/// <summary>The engine counts rows from the bottom.</summary>
		public void SetPixel(int x, int y, Color color)
		{
			var i = ((height - 1 - y) * width + x) * 4;
			pixels[i] = (byte)Mathf.RoundToInt(color.r * 255);
			pixels[i + 1] = (byte)Mathf.RoundToInt(color.g * 255);
			pixels[i + 2] = (byte)Mathf.RoundToInt(color.b * 255);
			pixels[i + 3] = (byte)Mathf.RoundToInt(color.a * 255);
		}

		/// <summary>
		/// Empty in this stub, since SetPixel already writes the bytes EncodeToPNG reads; in Unity,
		/// Apply is needed to upload pixel changes to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			using var stream = new MemoryStream();
			new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return stream.ToArray();
		}
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public class Animator : Component
	{
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

		/// <summary>
		/// In this stub the id comes from string.GetHashCode, which .NET randomizes per process,
		/// unlike Unity, whose hash of a name is the same in every run.
		/// </summary>
		public static int StringToHash(string name) => name.GetHashCode();
		public void SetBool(int id, bool value) => bools[id] = value;
		public bool GetBool(int id) => bools.GetValueOrDefault(id);
	}

	/// <summary>Reads a file: URL in the background.</summary>
	public class WWW : CustomYieldInstruction
	{
		readonly Task<byte[]> download;

		/// <summary>
		/// Only file paths work in this stub, read from disk through the URL's LocalPath; Unity's
		/// WWW also fetches http and https URLs.
		/// </summary>
		public WWW(string url) => download = Task.Run(() => File.ReadAllBytes(new Uri(url).LocalPath));

		public override bool keepWaiting => !download.IsCompleted;
		public string text => Encoding.UTF8.GetString(download.Result);

		public Texture2D texture
		{
			get
			{
				var image = ImageResult.FromMemory(download.Result, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				var texture = new Texture2D(image.Width, image.Height);
				image.Data.CopyTo(texture.pixels, 0);
				return texture;
			}
		}
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	public class SpaceAttribute : Attribute
	{
		public SpaceAttribute(float height) { }
	}

	public class HideInInspector : Attribute
	{
	}

	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public readonly Type type;
		public RequireComponent(Type type) => this.type = type;
	}
}
