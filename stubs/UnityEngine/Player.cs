// Stand-in for the Unity player loop: a headless, fixed-step frame driver (1/60 s per frame, never the wall
// clock) that runs MonoBehaviour messages by reflection, coroutines, Invoke, end-of-frame destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Player
	{
		public const float FrameTime = 1f / 60f;
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<string, Type> s_scenes = new Dictionary<string, Type>();
		static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
		internal static string s_sceneName = "";
		static string s_pendingScene;
		static AsyncOperation s_pendingOp;

		/// <summary>Raised once a frame after every Update; plug-in stand-ins (tweens) advance here.</summary>
		public static event Action onUpdate;
		/// <summary>Where Debug output goes; stdout unless the host says otherwise.</summary>
		public static Action<string> log = Console.WriteLine;
		public static bool quitRequested { get; internal set; }

		internal class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public double at;
			public float rate;
		}

		/// <summary>The host's scene table: a scene name and the scene script its root object carries, then the scene's
		/// other scripts that no field reaches (the game finds them through their static instance()), each built on a
		/// blank root object of its own before the scene script's.</summary>
		public static void RegisterScene(string name, Type sceneScript, params Type[] sceneObjects) { s_scenes[name] = sceneScript; s_sceneObjects[name] = sceneObjects; }
		static readonly Dictionary<string, Type[]> s_sceneObjects = new Dictionary<string, Type[]>();
		/// <summary>Game scripts that sit on the scene script's own object in the scene (they reach each other by
		/// GetComponent/SendMessage), added before it.</summary>
		public static void RegisterSceneRootScripts(string name, params Type[] scripts) { s_rootScripts[name] = scripts; }
		static readonly Dictionary<string, Type[]> s_rootScripts = new Dictionary<string, Type[]>();

		/// <summary>Steps frames until the given game seconds have passed (unscaled).</summary>
		public static void Run(float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / FrameTime);
			for (int i = 0; i < frames && !quitRequested; i++) Frame();
		}

		/// <summary>Steps frames until the condition holds or the seconds run out; tells which.</summary>
		public static bool RunUntil(Func<bool> condition, float seconds)
		{
			int frames = Mathf.RoundToInt(seconds / FrameTime);
			for (int i = 0; i < frames && !quitRequested; i++)
			{
				if (condition()) return true;
				Frame();
			}
			return condition();
		}

		public static void Frame()
		{
			Time.Advance();
			var live = Behaviours();
			// FixedUpdate runs exactly once per frame whenever timeScale is above zero, and never
			// when it is zero; Unity instead runs it zero or more times a frame, once for each
			// fixedDeltaTime step of scaled time that has passed.
			foreach (MonoBehaviour mb in live) if (mb.m_live && Time.timeScale > 0) Message(mb, "FixedUpdate");
			foreach (MonoBehaviour mb in live)
				if (mb.m_live && !mb.m_started)
				{
					mb.m_started = true;
					if (Message(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
				}
			foreach (MonoBehaviour mb in live) if (mb.m_live && mb.m_started) Message(mb, "Update");
			foreach (Invocation inv in s_invokes.ToArray())
			{
				if (inv.at > Time.timeAsDouble + 1e-6 || !s_invokes.Contains(inv)) continue;
				if (inv.rate > 0) inv.at += inv.rate; else s_invokes.Remove(inv);
				if (inv.owner) Call(inv.owner, inv.method, null, true);
			}
			StepCoroutines(false);
			onUpdate?.Invoke();
			foreach (MonoBehaviour mb in live) if (mb.m_live && mb.m_started) Message(mb, "LateUpdate");
			// Progress climbs by a fixed 0.3 a frame up to the 0.9 cap (0.3, 0.6, 0.9 over three
			// frames) and then waits for allowSceneActivation, whereas Unity's progress follows
			// the actual loading work.
			if (s_pendingOp != null && s_pendingOp.progress < 0.9f) s_pendingOp.progress = Mathf.Min(0.9f, s_pendingOp.progress + 0.3f);
			StepCoroutines(true);
			Input.EndFrame();
			foreach (var d in s_destroyQueue.ToArray())
				if (d.Value <= Time.timeAsDouble + 1e-6) { s_destroyQueue.Remove(d); DestroyNow(d.Key); }
			s_coroutines.RemoveAll(c => c.m_done);
			if (s_pendingScene != null && (s_pendingOp == null || (s_pendingOp.allowSceneActivation && s_pendingOp.progress >= 0.9f)))
			{
				string name = s_pendingScene;
				AsyncOperation op = s_pendingOp;
				s_pendingScene = null;
				s_pendingOp = null;
				BuildScene(name);
				op?.Finish();
			}
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done) continue;
				if (!co.m_owner || !co.m_owner.gameObject.activeInHierarchy) { co.Stop(); continue; }
				if (co.Ready(endOfFrame)) co.Resume();
			}
		}

		static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in s_objects)
				foreach (Component c in go.m_components)
					if (c is MonoBehaviour mb && mb.m_live) list.Add(mb);
			return list;
		}

		/// <summary>Runs OnApplicationQuit on every live behaviour and saves PlayerPrefs, as the player does on exit.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour mb in Behaviours()) Message(mb, "OnApplicationQuit");
			PlayerPrefs.Save();
			quitRequested = true;
		}

		internal static AsyncOperation LoadScene(string name, bool async)
		{
			if (!s_scenes.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: not in the scene table"); return null; }
			s_pendingScene = name;
			s_pendingOp = async ? new AsyncOperation() : null;
			return s_pendingOp;
		}

		static void BuildScene(string name)
		{
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && go.transform.m_parent == null && !go.m_dontDestroy) DestroyNow(go);
			s_destroyQueue.RemoveAll(d => d.Key == null);
			s_sceneName = name;
			Debug.Log("[scene] " + name);
			var cam = new GameObject("Main Camera");
			cam.m_placeholder = true;
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.AddComponent<AudioSource>();
			var laidOut = new List<GameObject>();
			foreach (Type script in s_sceneObjects[name].Append(s_scenes[name]))
			{
				// The scene's content a job needs, from a plain layout file Resources/Scenes/<script>.layout.json: the file's
				// root object is this root (its scripts' fields may be set there, e.g. "/CanvasPopup"), its children the content.
				GameObject root;
				if (System.IO.File.Exists(System.IO.Path.Combine(Resources.root, "Scenes", script.Name + ".layout.json")))
				{
					GameObject content = Layout.LoadPrefab("Scenes/" + script.Name);
					content.m_activeSelf = false;
					root = (GameObject)Clone(content, null, false);
					root.name = script.Name;
					root.m_layout = false;
					laidOut.Add(root);
				}
				else root = new GameObject(script.Name) { m_activeSelf = false };
				// All of a root's scripts first, then their blank fields, so that scripts on one object find each other.
				root.m_placeholder = false;
				if (script == s_scenes[name] && s_rootScripts.TryGetValue(name, out Type[] shared))
					foreach (Type t in shared) if (root.GetComponent(t) == null) root.AddComponent(t);
				if (root.GetComponent(script) == null) root.AddComponent(script);
				root.m_placeholder = true;
				foreach (Component c in root.m_components.ToArray()) Placeholders.Fill(c, 1);
				root.SetActive(true);
			}
			foreach (GameObject root in laidOut) Layout.LinkScene(root, "Scenes/" + root.name);
		}

		internal static object Message(MonoBehaviour mb, string method) => Invoke(mb, Find(mb.GetType(), method, 0), null);

		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			if (m == null) return null;
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal static MethodInfo Find(Type type, string method, int args)
		{
			string key = type.FullName + ":" + method + ":" + args;
			if (s_methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args);
			return s_methods[key] = found;
		}

		/// <summary>SendMessage: the method by name, with the value when it takes one.</summary>
		internal static bool CallMessage(MonoBehaviour mb, string method, object value)
		{
			MethodInfo m = Find(mb.GetType(), method, 1);
			if (m != null) { Invoke(mb, m, new[] { value }); return true; }
			m = Find(mb.GetType(), method, 0);
			if (m != null) { Invoke(mb, m, null); return true; }
			return false;
		}

		internal static object Call(MonoBehaviour mb, string method, object value, bool logMissing)
		{
			MethodInfo m = value != null ? Find(mb.GetType(), method, 1) : null;
			if (m != null) return Invoke(mb, m, new[] { value });
			m = Find(mb.GetType(), method, 0);
			if (m == null && logMissing) Debug.LogError("Trying to call method " + mb.GetType().Name + "." + method + " which does not exist");
			return Invoke(mb, m, null);
		}

		/// <summary>Awake, OnEnable and OnDisable as the active state of a tree changes, as Unity calls them.</summary>
		internal static void Refresh(GameObject go)
		{
			if (go.m_asset || go.m_destroyed) return;
			bool active = go.activeInHierarchy;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
				if (active && !mb.m_awoken) { mb.m_awoken = true; Message(mb, "Awake"); }
				bool live = active && mb.m_enabled && !mb.m_destroyed && go.activeInHierarchy;
				if (live != mb.m_live) { mb.m_live = live; Message(mb, live ? "OnEnable" : "OnDisable"); }
				if (!active) mb.StopAllCoroutines();
			}
			foreach (Transform t in go.transform.m_children.ToArray()) Refresh(t.gameObject);
		}

		internal static void Destroy(Object o, float t)
		{
			if (o is null) return;
			s_destroyQueue.Add(new KeyValuePair<Object, double>(o, Time.timeAsDouble + t));
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.m_destroyed) return;
			if (o is GameObject go)
			{
				foreach (Transform t in go.transform.m_children.ToArray()) DestroyNow(t.gameObject);
				foreach (Component c in go.m_components.ToArray()) Kill(c);
				go.m_destroyed = true;
				go.transform.m_parent?.m_children.Remove(go.transform);
				s_objects.Remove(go);
			}
			else if (o is Transform tr) DestroyNow(tr.gameObject);
			else if (o is Component c) { Kill(c); c.gameObject.m_components.Remove(c); }
			else o.m_destroyed = true;
		}

		static void Kill(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb.m_live) { mb.m_live = false; Message(mb, "OnDisable"); }
				if (mb.m_awoken) Message(mb, "OnDestroy");
				mb.StopAllCoroutines();
				s_invokes.RemoveAll(i => i.owner == mb);
			}
			c.m_destroyed = true;
		}

		/// <summary>Moves a tree between the prefab (asset) world and the live scene.</summary>
		internal static void Adopt(GameObject go, bool asset)
		{
			go.m_asset = asset;
			s_objects.Remove(go);
			if (!asset) s_objects.Add(go);
			foreach (Transform t in go.transform.m_children) Adopt(t.gameObject, asset);
		}

		// ---- Instantiate: a deep copy of the tree; references inside it point at the copies ----

		internal static Object Clone(Object original, Transform parent, bool worldStays)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, asset, null);
				asset.name = original.name + "(Clone)";
				return asset;
			}
			var map = new Dictionary<object, object>();
			GameObject copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			copy.m_dontDestroy = false;
			Adopt(copy, false);
			if (parent != null) copy.transform.SetParent(parent, worldStays);
			else Refresh(copy);
			return original is GameObject ? copy : (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, true) { m_activeSelf = src.m_activeSelf, m_placeholder = src.m_placeholder, m_blankDepth = src.m_blankDepth, m_layout = src.m_layout, tag = src.tag, layer = src.layer };
			RectTransform s = src.m_transform, d = go.m_transform;
			d.localPosition = s.localPosition; d.localRotation = s.localRotation; d.localScale = s.localScale;
			d.sizeDelta = s.sizeDelta; d.anchorMin = s.anchorMin; d.anchorMax = s.anchorMax; d.pivot = s.pivot;
			map[src] = go;
			map[s] = d;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_gameObject = go;
				if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
				go.m_components.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in src.m_transform.m_children)
			{
				GameObject cc = CopyTree(ch.gameObject, map);
				cc.m_transform.m_parent = d;
				d.m_children.Add(cc.m_transform);
			}
			return go;
		}

		static readonly Assembly s_stubs = typeof(Player).Assembly;

		// Unity copies serialized fields; the stand-ins' own components keep all their state.
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.DeclaringType.Assembly == s_stubs || Placeholders.Serialized(f, false))
					{
						object v = f.GetValue(from);
						if (CopyValue(v, map, out object nv)) f.SetValue(to, nv);
					}
		}

		static bool CopyValue(object v, Dictionary<object, object> map, out object result)
		{
			result = v;
			if (v == null || v is string || v.GetType().IsValueType) return true;
			if (v is Object o) { if (map != null && map.TryGetValue(o, out object m)) result = m; return true; }
			if (v is Array a)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { CopyValue(a.GetValue(i), map, out object e); n.SetValue(e, i); }
				result = n;
				return true;
			}
			if (v is IList l && v.GetType().IsGenericType)
			{
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) { CopyValue(e, map, out object ne); n.Add(ne); }
				result = n;
				return true;
			}
			if (v.GetType().IsSerializable && !(v is Delegate))
			{
				result = Activator.CreateInstance(v.GetType(), true);
				CopyFields(v, result, map);
				return true;
			}
			return false;
		}
	}

	public static class Time
	{
		internal static double s_time, s_unscaled;
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Defaults to 1/60 s here, where Unity's default fixed step is 0.02 s, and Frame never
		/// reads this value, so setting it does not change how often FixedUpdate runs.
		/// </summary>
		public static float fixedDeltaTime { get; set; } = Player.FrameTime;
		/// <summary>
		/// Simply returns deltaTime in this stub, with no smoothing over recent frames as Unity
		/// applies.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		public static float time => (float)s_time;
		public static double timeAsDouble => s_time;
		public static float unscaledTime => (float)s_unscaled;
		public static double unscaledTimeAsDouble => s_unscaled;
		/// <summary>
		/// Counts the fixed 1/60 s steps that Frame has taken rather than wall-clock time as in
		/// Unity, so a host that runs frames faster or slower than real time sees game time here;
		/// timeScale does not affect it.
		/// </summary>
		public static float realtimeSinceStartup => (float)s_unscaled;
		/// <summary>
		/// Returns the same value as Time.time and is not reset when BuildScene loads a scene,
		/// whereas Unity restarts it at zero on each scene load.
		/// </summary>
		public static float timeSinceLevelLoad => (float)s_time;
		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = Player.FrameTime;
			// deltaTime is always exactly 1/60 s times timeScale (a timeScale of 0.5 gives 1/120
			// s), never the measured gap between frames that Unity reports, so frame timing is the
			// same on every run.
			deltaTime = Player.FrameTime * timeScale;
			s_unscaled += unscaledDeltaTime;
			s_time += deltaTime;
		}
	}
}
