// Stand-in for the Unity engine's services and plain components: Time (a fixed step set by the host),
// Debug (standard output), Input (state set by the host), PlayerPrefs (in memory, saved to a file only
// where the host names one), JsonUtility (handed on to Newtonsoft.Json), WWW (a real HTTP POST),
// SystemInfo (the real machine), an orthographic top-down Camera, Animator recording its parameters,
// renderers, audio, particles, colliders, gizmos and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>The fixed frame step, chosen by the host.</summary>
		public static float FrameStep = 1f / 30f;
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		/// <summary>
		/// Returns the simulated time, not wall-clock time as in Unity, so it moves only when the
		/// host advances a frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }

		internal static void Advance()
		{
			// deltaTime is always the fixed FrameStep, unlike Unity, where it is the measured
			// length of the last frame.
			deltaTime = FrameStep;
			time += FrameStep;
		}

		internal static void Reset()
		{
			time = 0;
			deltaTime = 0;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild = true;
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e)
		{
			string trace = e.StackTrace ?? "";
			// Prints only the type, message and first stack line, where Unity logs the whole
			// trace.
			Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + " " + trace.Split('\n')[0].Trim());
		}
	}

	public enum KeyCode { Space, P, V, O, N, T, R }

	/// <summary>Input state: the host sets it before a frame; the down and up flags last one frame.</summary>
	public static class Input
	{
		public static Vector3 mousePosition;
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		private static readonly bool[] buttonHeld = new bool[3], buttonDown = new bool[3], buttonUp = new bool[3];

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return buttonDown[button]; }
		public static bool GetMouseButtonUp(int button) { return buttonUp[button]; }

		public static void PressKey(KeyCode key) { held.Add(key); down.Add(key); }
		public static void ReleaseKey(KeyCode key) { held.Remove(key); }

		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed && !buttonHeld[button]) buttonDown[button] = true;
			if (!pressed && buttonHeld[button]) buttonUp[button] = true;
			buttonHeld[button] = pressed;
		}

		internal static void EndFrame()
		{
			down.Clear();
			Array.Clear(buttonDown, 0, 3);
			Array.Clear(buttonUp, 0, 3);
		}

		internal static void Reset()
		{
			EndFrame();
			held.Clear();
			Array.Clear(buttonHeld, 0, 3);
			mousePosition = Vector3.zero;
		}
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, string> values = new Dictionary<string, string>();
		private static string file;

		/// <summary>Where Save writes; the prefs are loaded from it when it exists. Null keeps them in memory.</summary>
		public static string FilePath
		{
			get { return file; }
			set
			{
				file = value;
				// Unlike Unity's platform storage, prefs stay in memory unless FilePath is set,
				// and setting it replaces all current values with the file's or with none.
				values = file != null && File.Exists(file)
					? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
					: new Dictionary<string, string>();
			}
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void SetString(string key, string value) { values[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value.ToString(); }
		public static void DeleteKey(string key) { values.Remove(key); }

		public static void Save()
		{
			if (file != null) File.WriteAllText(file, JsonConvert.SerializeObject(values, Formatting.Indented));
		}
	}

	/// <summary>JSON over the public and [SerializeField] fields of [Serializable] classes, as the engine does.</summary>
	public static class JsonUtility
	{
		private class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				if (typeof(Object).IsAssignableFrom(objectType)) return new List<MemberInfo>();
				return Engine.SerializedFields(objectType).Cast<MemberInfo>().ToList();
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = property.Writable = true;
				return property;
			}
		}

		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		public static string ToJson(object obj) { return obj == null ? "" : JsonConvert.SerializeObject(obj, Settings); }

		public static T FromJson<T>(string json)
		{
			T value = JsonConvert.DeserializeObject<T>(json, Settings);
			if (value != null) Engine.FillSerialized(value, 0);
			return value;
		}
	}

	/// <summary>A real HTTP POST (or GET without data) through HttpClient, which honours the proxy settings.</summary>
	public class WWW
	{
		private readonly Task task;

		public string url { get; private set; }
		public string error { get; private set; }
		public string text { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = Run(postData, headers);
		}

		private async Task Run(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				string contentType = "application/x-www-form-urlencoded";
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
				{
					foreach (var header in headers)
					{
						if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = header.Value;
						else request.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				if (request.Content != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
				// A client per request, so it takes the proxy setting in force now.
				using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
				HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false);
				text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.GetBaseException().Message;
				text = "";
			}
		}
	}

	public static class Application
	{
		public static bool isEditor = false;
		public static bool isFocused = true;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Screen
	{
		public static int sleepTimeout;
		public static int width = 1280;
		public static int height = 720;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The machine name, not a hardware-derived identifier as in Unity; deviceModel,
		/// graphicsDeviceID and processorFrequency give fixed values.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 0; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}

	/// <summary>An orthographic camera looking straight down: world x/z map to screen x/y.</summary>
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		public static Camera main
		{
			// Checks the Camera component's own tag, which in this stub is separate from its
			// GameObject's.
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); }
		}

		private float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			Vector3 c = transform.position;
			// Ignores the camera's rotation, unlike Unity; e.g. with size 5 and height 720 a unit
			// is 72 pixels, so a point 1 to the right of the camera lands at x 712 on a 1280
			// screen.
			return new Vector3((world.x - c.x) * PixelsPerUnit + Screen.width / 2f, (world.z - c.z) * PixelsPerUnit + Screen.height / 2f, c.y - world.y);
		}

		/// <summary>The point on the ground plane (y = 0) under a screen point.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 screen)
		{
			Vector3 c = transform.position;
			return new Vector3((screen.x - Screen.width / 2f) / PixelsPerUnit + c.x, 0f, (screen.y - Screen.height / 2f) / PixelsPerUnit + c.z);
		}
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}
	}

	public class Sprite : Object { }
	public class AudioClip : Object { }

	public class Material : Object
	{
		public Color color = Color.white;
	}

	public class Renderer : Component
	{
		public int sortingOrder;
		public Material material = new Material();
	}

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class AudioSource : Behaviour
	{
		/// <summary>
		/// Only logs the clip name; no sound plays, unlike Unity.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { Debug.Log("[audio] " + (clip == null ? "none" : clip.name)); }
	}

	public class Collider : Component { }

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
	}

	public class ParticleSystem : Component
	{
		public float duration = 1f;
		// Particle systems play on awake: from the moment the object is made.
		private float startedAt = Time.time;
		/// <summary>
		/// True for duration seconds of simulated time after creation or Play; there is no looping
		/// or Stop, unlike Unity.
		/// </summary>
		public bool isPlaying { get { return startedAt >= 0 && Time.time - startedAt < duration; } }
		public void Play() { startedAt = Time.time; }
	}

	public struct AnimatorStateInfo
	{
		internal string state;
		public bool IsName(string name) { return state == name; }
	}

	/// <summary>Records parameters and the state set by Play (or by the host, playing the animation's part).</summary>
	public class Animator : Behaviour
	{
		public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public readonly List<string> triggers = new List<string>();
		public string currentState = "";

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) ? (float)v : 0f; }
		/// <summary>
		/// Triggers are only appended and never consumed, unlike Unity, which resets a trigger once
		/// a transition uses it.
		/// </summary>
		public void SetTrigger(string name) { triggers.Add(name); }
		public void Play(string stateName) { currentState = stateName; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { state = currentState }; }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string tooltip) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TextAreaAttribute : Attribute
	{
		public TextAreaAttribute(int minLines, int maxLines) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CreateAssetMenuAttribute : Attribute
	{
		public string menuName;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
	}
}
