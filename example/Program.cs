// The start: does the host's part of the Unity player and no more. It registers the scene table, loads the
// first scene ("logo"), and steps frames while it reads its input script (a file argument, or stdin), one
// command a line:
//   wait <seconds>                  steps frames for that much game time
//   click <Component>.<method> [arg] calls what a scene button's listener would, on the live object of that type
//                                   (or a static method, e.g. SceneManager.LoadScene start; of a stand-in, only its public
//                                   members); a returned value, or
//                                   a field or property named instead of a method, is printed: [start] X.y -> value
//                                   (with an arg, that field or property of the value: click X.transform localScale;
//                                   an array prints its elements);
//                                   for an object parameter the arg is a scene path (GameObject.Find), a toggle is turned on
//   touch <x> <y>                   a tap on the touch screen
//   drag <x1> <y1> <x2> <y2> [<s>]  one finger from the first point to the second over s seconds (0.25)
//   pinch <cx> <cy> <d1> <d2> [<s>] two fingers about the centre, side by side, spread from d1 to d2 apart
//                                   (d2 < d1 pinches in) over s seconds (0.25)
//                                   drag and pinch: a frame of Began, frames of Moved (position and
//                                   deltaPosition), a frame of Ended
//   key <name>                      a key press (KeyCode name)
// The game's log goes to stdout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		string[] script = args.Length > 0 ? File.ReadAllLines(args[0])
			: Console.IsInputRedirected ? Console.In.ReadToEnd().Split('\n') : new string[0];
		// No script: the start runs ten seconds, from the logo to the lobby.
		if (!script.Any(l => l.Trim().Length > 0 && !l.Trim().StartsWith("#"))) script = new[] { "wait 10" };
		// GAME_STUB_SERVERS=<port>: the coupon and reward servers' stand-in answers on 127.0.0.1:<port>, and the game's hosts go there.
		string port = Environment.GetEnvironmentVariable("GAME_STUB_SERVERS");
		if (!string.IsNullOrEmpty(port)) Environment.SetEnvironmentVariable("GAME_SERVER_HOSTS", StubServers.Start(int.Parse(port)).hostsSetting);
		Run(script);
		return 0;
	}

	public static void Run(IEnumerable<string> script)
	{
		Player.RegisterScene("logo", typeof(SceneLogo));
		Player.RegisterScene("loading", typeof(SceneLoading));
		// After the scene script, the scene's objects that the game finds only through their instance().
		Player.RegisterScene("lobby", typeof(SceneLobby), typeof(SoundPool), typeof(PrefabPool), typeof(TickerMessage));
		Player.RegisterScene("play", typeof(ScenePlay), typeof(SoundPool), typeof(PrefabPool), typeof(TickerMessage), typeof(TutorialProc), typeof(PopupManager));
		Player.RegisterSceneRootScripts("play", typeof(KgGameLogic));   // the scene's logic shares ScenePlay's object (they SendMessage each other)
		Player.RegisterScene("start", typeof(SceneStart), typeof(StoryTelling), typeof(TutorialProc), typeof(SoundPool));
		// The publisher's title scene and the lobby it loads under its own name.
		Player.RegisterScene("startVelrovo", typeof(SceneStartVelrovo));
		Player.RegisterScene("lobbyVelrovo", typeof(SceneLobby), typeof(SoundPool), typeof(PrefabPool), typeof(TickerMessage));
		SceneManager.LoadScene("logo");
		Player.Frame();
		foreach (string raw in script)
		{
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			if (Player.quitRequested) break;
			string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			switch (w[0])
			{
				case "wait": Player.Run(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				case "click": Click(w[1], w.Length > 2 ? w[2] : null); Player.Frame(); break;
				case "touch":
					Vector2 p = new Vector2(float.Parse(w[1]), float.Parse(w[2].Split(' ')[0]));
					Input.SetTouches(new Touch { position = p, phase = TouchPhase.Began, tapCount = 1 });
					Player.Frame();
					Input.SetTouches(new Touch { position = p, phase = TouchPhase.Ended, tapCount = 1 });
					Player.Frame();
					break;
				case "drag": case "pinch":
					float[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
					var c = new Vector2(a[0], a[1]);
					if (w[0] == "drag") Gesture(new[] { c }, new[] { new Vector2(a[2], a[3]) }, a.Length > 4 ? a[4] : 0.25f);
					else Gesture(new[] { c - new Vector2(a[2] / 2, 0), c + new Vector2(a[2] / 2, 0) }, new[] { c - new Vector2(a[3] / 2, 0), c + new Vector2(a[3] / 2, 0) }, a.Length > 4 ? a[4] : 0.25f);
					break;
				case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1])); Player.Frame(); break;
				default: Console.WriteLine("[start] unknown command: " + line); break;
			}
		}
		if (!Player.quitRequested) Player.Quit();
	}

	/// <summary>Fingers go from their first to their last points: a frame of Began, even steps of Moved, a frame of Ended.</summary>
	static void Gesture(Vector2[] from, Vector2[] to, float seconds)
	{
		int steps = Math.Max(1, Mathf.RoundToInt(seconds / Player.FrameTime));
		for (int i = 0; i <= steps + 1; i++)
		{
			var touches = new Touch[from.Length];
			for (int f = 0; f < from.Length; f++)
			{
				Vector2 step = (to[f] - from[f]) / steps;
				int k = Math.Min(i, steps);
				touches[f] = new Touch { fingerId = f, position = from[f] + step * k, deltaPosition = i == 0 || i > steps ? Vector2.zero : step,
					phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved, tapCount = 1 };
			}
			Input.SetTouches(touches);
			Player.Frame();
		}
	}

	/// <summary>A value, or for an object parameter the path of a scene object (GameObject.Find); a toggle is
	/// switched on first, as the tap that raises its listener does.</summary>
	static object Arg(string arg, Type t)
	{
		// A value type the game converts from a plain one (ObscuredInt from int), as the listener's call does.
		MethodInfo from = t.GetMethods().FirstOrDefault(x => x.Name == "op_Implicit" && x.ReturnType == t && x.GetParameters()[0].ParameterType.IsPrimitive);
		if (from != null) return from.Invoke(null, new[] { Convert.ChangeType(arg, from.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) });
		if (!typeof(UnityEngine.Object).IsAssignableFrom(t)) return Convert.ChangeType(arg, t, System.Globalization.CultureInfo.InvariantCulture);
		GameObject go = GameObject.Find(arg);
		if (t == typeof(GameObject)) return go;
		Component c = go.GetComponent(t);
		if (c is UnityEngine.UI.Toggle toggle) toggle.isOn = true;
		return c;
	}

	static void Click(string target, string arg)
	{
		int dot = target.LastIndexOf('.');
		Type type = typeof(SceneLogo).Assembly.GetType(target.Substring(0, dot))
			?? typeof(Player).Assembly.GetTypes().FirstOrDefault(t => t.Name == target.Substring(0, dot));
		string name = target.Substring(dot + 1);
		object obj = type == null ? null : UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault();
		// The game's members as its listeners reach them; a stand-in's public ones only (its test-only switches are internal).
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | (type?.Assembly == typeof(SceneLogo).Assembly ? BindingFlags.NonPublic : 0);
		MethodInfo m = type?.GetMethods(flags)
			.Where(x => x.Name == name && x.GetParameters().Length == (arg == null ? 0 : 1))
			.OrderBy(x => arg != null && typeof(UnityEngine.Object).IsAssignableFrom(x.GetParameters()[0].ParameterType)).FirstOrDefault();
		MemberInfo member = (MemberInfo)m ?? type?.GetMember(name, flags).FirstOrDefault(x => x is FieldInfo || x is PropertyInfo);
		bool isStatic = m != null ? m.IsStatic : member is FieldInfo f ? f.IsStatic : (member as PropertyInfo)?.GetGetMethod(true).IsStatic == true;
		if (obj == null && member != null && !isStatic)
			obj = type.GetMethod("instance", BindingFlags.Static | BindingFlags.Public)?.Invoke(null, null);
		if (member == null || (obj == null && !isStatic)) { Console.WriteLine("[start] no live " + target); return; }
		if (m == null)
		{
			// A value the screen shows: printed as the method's result would be.
			object value = member is FieldInfo fi ? fi.GetValue(obj) : ((PropertyInfo)member).GetValue(obj);
			// With an arg, that field or property of the value (e.g. click PinchZoom.transform localPosition).
			if (arg != null) value = value?.GetType().GetProperty(arg)?.GetValue(value) ?? value?.GetType().GetField(arg)?.GetValue(value);
			// An array shows its elements (e.g. click BarrackTower.m_assignedTargets).
			if (value is Array items) value = "[" + string.Join(", ", items.Cast<object>().Select(x => x ?? "null")) + "]";
			Console.WriteLine("[start] " + target + " -> " + (value?.GetType().GetProperty("text")?.GetValue(value) ?? value));
			return;
		}
		object[] args = arg == null ? null : new[] { Arg(arg, m.GetParameters()[0].ParameterType) };
		object result;
		try { result = m.Invoke(obj, args); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
		if (result is System.Collections.IEnumerator e2 && obj is MonoBehaviour mb) mb.StartCoroutine(e2);
		else if (m.ReturnType != typeof(void)) Console.WriteLine("[start] " + target + " -> " + result);
	}
}
