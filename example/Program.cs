// The start: does the host's part of the Unity player and no more. It registers the scene table, loads the
// first scene ("logo"), and steps frames while it reads its input script (a file argument, or stdin), one
// command a line:
//   wait <seconds>                  steps frames for that much game time
//   click <Component>.<method> [arg] calls what a scene button's listener would, on the live object of that type
//                                   (or a static method, e.g. SceneManager.LoadScene start); a returned value, or
//                                   a field or property named instead of a method, is printed: [start] X.y -> value
//   touch <x> <y>                   a tap on the touch screen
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
			: Console.IsInputRedirected ? Console.In.ReadToEnd().Split('\n') : new[] { "wait 10" };
		Run(script);
		return 0;
	}

	public static void Run(IEnumerable<string> script)
	{
		Player.RegisterScene("logo", typeof(SceneLogo));
		Player.RegisterScene("loading", typeof(SceneLoading));
		Player.RegisterScene("lobby", typeof(SceneLobby));
		Player.RegisterScene("play", typeof(ScenePlay));
		Player.RegisterScene("start", typeof(SceneStart));
		// The publisher's title scene and the lobby it loads under its own name.
		Player.RegisterScene("startVelrovo", typeof(SceneStartVelrovo));
		Player.RegisterScene("lobbyVelrovo", typeof(SceneLobby));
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
				case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1])); Player.Frame(); break;
				default: Console.WriteLine("[start] unknown command: " + line); break;
			}
		}
		if (!Player.quitRequested) Player.Quit();
	}

	static void Click(string target, string arg)
	{
		int dot = target.LastIndexOf('.');
		Type type = typeof(SceneLogo).Assembly.GetType(target.Substring(0, dot))
			?? typeof(Player).Assembly.GetTypes().FirstOrDefault(t => t.Name == target.Substring(0, dot));
		string name = target.Substring(dot + 1);
		object obj = type == null ? null : UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault();
		MethodInfo m = type?.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (arg == null ? 0 : 1));
		MemberInfo member = (MemberInfo)m ?? type?.GetMember(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x is FieldInfo || x is PropertyInfo);
		bool isStatic = m != null ? m.IsStatic : member is FieldInfo f ? f.IsStatic : (member as PropertyInfo)?.GetGetMethod(true).IsStatic == true;
		if (obj == null && member != null && !isStatic)
			obj = type.GetMethod("instance", BindingFlags.Static | BindingFlags.Public)?.Invoke(null, null);
		if (member == null || (obj == null && !isStatic)) { Console.WriteLine("[start] no live " + target); return; }
		if (m == null)
		{
			// A value the screen shows: printed as the method's result would be.
			object value = member is FieldInfo fi ? fi.GetValue(obj) : ((PropertyInfo)member).GetValue(obj);
			Console.WriteLine("[start] " + target + " -> " + (value?.GetType().GetProperty("text")?.GetValue(value) ?? value));
			return;
		}
		object[] args = arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
		object result;
		try { result = m.Invoke(obj, args); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
		if (result is System.Collections.IEnumerator e2 && obj is MonoBehaviour mb) mb.StartCoroutine(e2);
		else if (m.ReturnType != typeof(void)) Console.WriteLine("[start] " + target + " -> " + result);
	}
}
