// Stand-in for Unity's engine services: Resources (over the Resources/ folder), PlayerPrefs (kept in a file),
// Application, Screen, Debug, Input (fed by the host), SceneManager, Camera, audio, renderers, physics and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes { get; internal set; } = new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
	}
	public class Texture : Object
	{
		public int width { get; set; } = 256;
		public int height { get; set; } = 256;
	}
	public class Texture2D : Texture { }
	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; } = new Texture2D();
		public Rect rect => new Rect(0, 0, texture.width, texture.height);
		public Vector2 pivot => new Vector2(texture.width / 2f, texture.height / 2f);
	}
	/// <summary>
	/// Every clip here is one second long; Unity gives the clip's real duration.
	/// </summary>
	public class AudioClip : Object { public float length => 1f; }
	public class Material : Object { public Color color { get; set; } = Color.white; }

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static readonly string[] s_textExtensions = { ".bytes", ".txt", ".xml", ".json", ".csv" };

		/// <summary>The Resources folder beside the program (GAME_RESOURCES names another).</summary>
		public static string root => Environment.GetEnvironmentVariable("GAME_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type)
		{
			path = path.TrimStart('/');   // a path is relative to the Resources folder (an empty folder name leaves a "/" in front)
			string key = type.Name + ":" + path;
			if (s_cache.TryGetValue(key, out Object cached) && cached) return cached;
			string file = s_textExtensions.Select(e => Path.Combine(root, path + e)).FirstOrDefault(File.Exists);
			Object o;
			// Any type other than TextAsset, GameObject, Object or a component goes to
			// Placeholders.Asset whatever files exist, unlike Unity, which returns null for a path
			// holding no asset.
			if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
				o = file == null ? null : new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
			else if (type == typeof(GameObject) || type == typeof(Object))
				o = Layout.LoadPrefab(path);
			else if (typeof(Component).IsAssignableFrom(type))
				o = ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
			else
				o = type.IsAbstract ? null : Placeholders.Asset(type, Path.GetFileName(path));
			s_cache[key] = o;
			return o;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var list = new List<T>();
			// This stub always gives three placeholders named after the path with _0, _1 and _2,
			// unlike Unity, which returns the assets actually in that folder.
			for (int i = 0; i < 3; i++) list.Add((T)Placeholders.Asset(typeof(T), Path.GetFileName(path) + "_" + i));
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_values;
		static string file => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

		static Dictionary<string, string> values
		{
			get
			{
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, string>();
				if (File.Exists(file))
					foreach (string line in File.ReadAllLines(file))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) s_values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return s_values;
			}
		}
		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length) { char c = s[++i]; sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c); }
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void SetInt(string key, int value) { values[key] = "i" + value; }
		public static void SetFloat(string key, float value) { values[key] = "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { values[key] = "s" + value; }
		public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out string v) && v[0] == 'i' ? int.Parse(v.Substring(1)) : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out string v) && v[0] == 'f' ? float.Parse(v.Substring(1), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
		public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out string v) && v[0] == 's' ? v.Substring(1) : defaultValue;
		public static bool HasKey(string key) => values.ContainsKey(key);
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(file, values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
		}
	}

	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }
	public enum SystemLanguage { Chinese = 6, English = 10, German = 15, Italian = 21, Japanese = 22, Korean = 23, Unknown = 42 }

	public static class Application
	{
		/// <summary>Local files (PlayerPrefs, saves) go here: GAME_DATA_DIR, or ./gamedata.</summary>
		public static string persistentDataPath => Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(Environment.CurrentDirectory, "gamedata");
		public static string dataPath => AppContext.BaseDirectory;
		public static int targetFrameRate { get; set; } = 60;
		/// <summary>
		/// In this stub the platform is always Android and the language always English, unlike
		/// Unity, which reports the running device's.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static bool isPlaying => true;
		public static string version => "1.0";
		/// <summary>
		/// OpenURL only logs the address here; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("[OpenURL] " + url); }
		public static void Quit() { Debug.Log("[Quit]"); Player.Quit(); }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// The screen starts at a fixed 1280x720 and 320 dpi, not the device's, and changes only
		/// through SetResolution.
		/// </summary>
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi => 320f;
		public static int sleepTimeout { get; set; }
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public static class Debug
	{
		public static void Log(object message) { Player.log?.Invoke(message?.ToString() ?? "Null"); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Log("[warning] " + message); }
		public static void LogError(object message) { Log("[error] " + message); }
		public static void LogException(Exception e) { Log("[exception] " + e); }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Caching
	{
		public static bool CleanCache() => true;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27, Space = 32, Return = 13 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	/// <summary>A stand-in touch screen and keyboard; the host feeds it between frames.</summary>
	public static class Input
	{
		static Touch[] s_touches = new Touch[0];
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		public static int touchCount => s_touches.Length;
		public static Touch GetTouch(int i) => s_touches[i];
		public static Vector3 mousePosition { get; set; }
		public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key);
		/// <summary>
		/// The button number is ignored and the first touch stands in for the mouse; in Unity only
		/// button 0 follows touches.
		/// </summary>
		public static bool GetMouseButtonDown(int b) => s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Began;
		public static bool GetMouseButton(int b) => s_touches.Length > 0 && s_touches[0].phase != TouchPhase.Ended;
		public static bool GetMouseButtonUp(int b) => s_touches.Length > 0 && s_touches[0].phase == TouchPhase.Ended;

		/// <summary>Host: the touches of the next frame.</summary>
		public static void SetTouches(params Touch[] touches)
		{
			s_touches = touches;
			if (touches.Length > 0) mousePosition = touches[0].position;
		}
		/// <summary>Host: a key pressed in the next frame.</summary>
		public static void PressKey(KeyCode key) { s_keys.Add(key); }
		internal static void EndFrame() { s_keys.Clear(); s_touches = new Touch[0]; }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 360f;
		public bool orthographic { get; set; } = true;
		public Color backgroundColor { get; set; }
		public float depth { get; set; }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Player.s_objects)
					if (!go.m_destroyed && go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c) return c;
				return null;
			}
		}

		float unitsPerPixel => 2f * orthographicSize / Screen.height;
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			// The z passes through as the world z, and the camera is treated as orthographic even
			// when orthographic is false; in Unity, z is the distance in front of the camera, and
			// a perspective camera projects.
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / unitsPerPixel + Screen.width / 2f, (p.y - c.y) / unitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public AudioClip lastPlayed { get; private set; }
		public void Play() { isPlaying = clip != null; lastPlayed = clip; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip c) { lastPlayed = c; }
		public void PlayOneShot(AudioClip c, float volumeScale) { lastPlayed = c; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public Material material { get; set; } = new Material();
		public Material sharedMaterial { get { return material; } set { material = value; } }
	}
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }
	public class TrailRenderer : Renderer { }
	public class LineRenderer : Renderer
	{
		Vector3[] m_points = new Vector3[2];
		public int positionCount { get { return m_points.Length; } set { Array.Resize(ref m_points, value); } }
		public float startWidth { get; set; }
		public float endWidth { get; set; }
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public void SetPosition(int i, Vector3 p) { m_points[i] = p; }
		public Vector3 GetPosition(int i) => m_points[i];
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; } = true;
		public void Play() { isPlaying = true; }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Stop(bool withChildren) { isPlaying = false; }
		public void Clear() { }
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }
		public bool Play() { isPlaying = true; return true; }
		public bool Play(string name) { isPlaying = true; return true; }
		public void Stop() { isPlaying = false; }
	}

	public class Animator : Behaviour
	{
		public string lastTrigger { get; private set; }
		public void SetTrigger(string name) { lastTrigger = name; }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public Vector2 size { get; set; } = new Vector2(100, 100);
		// The box moves, turns and scales with its transform.
		public bool OverlapPoint(Vector2 p)
		{
			Vector2 c = (Vector2)transform.InverseTransformPoint(p) - offset;
			return Mathf.Abs(c.x) <= size.x / 2 && Mathf.Abs(c.y) <= size.y / 2;
		}
	}
	public class BoxCollider2D : Collider2D { }
	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
	}
	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public Transform transform => collider?.transform;
		public static implicit operator bool(RaycastHit2D h) => h.collider != null;
	}
	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			// Only colliders that hold the origin point are hit, and the first found wins. Unity
			// casts along the direction instead and returns the nearest hit.
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
				if (c.OverlapPoint(origin)) return new RaycastHit2D { collider = c, point = origin };
			return new RaycastHit2D();
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}
	public static class SceneManager
	{
		public static void LoadScene(string name) { Player.LoadScene(name, false); }
		public static AsyncOperation LoadSceneAsync(string name) => Player.LoadScene(name, true);
		public static Scene GetActiveScene() => new Scene { name = Player.s_sceneName };
	}
}

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type t) { } }
}

namespace UnityEngine
{
	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() => Environment.StackTrace;
	}
}
