// Stand-in for Unity prefabs: a prefab with a plain layout file (Resources/<path>.layout.json) is built from it,
// any other is a blank placeholder. A layout object's missing references and children are blank too. Layout: {"name", "pos":[x,y,z], "active", "components":{"Type":{"field":value}},
// "children":[...]}, or {"same": "<path>"}; a string value starting with "/" is a path from the prefab's root to an object of the field's type.
// A name that is no field sets the component's property of that name (e.g. "UnityEngine.RectTransform": {"localScale": [1.25, 1.25, 1]}).
// An event's value wires a persistent listener, as a scene does: {"target": "/path", "method": "Type.method", "arg": value}
// (e.g. a toggle's "onValueChanged" or a button's "onClick"; no "arg" for a method without one).
// In a scene's layout, a reference given as a path with no leading "/" (e.g. "ScenePlay/sceneRoot") is an object of another root
// of the scene, linked once all its roots are built (none if that root is not in the scene).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class Layout
	{
		internal static GameObject LoadPrefab(string path)
		{
			string file = Path.Combine(Resources.root, path + ".layout.json");
			// A level map has no blank: without its layout file it is missing, and Load gives null as in Unity.
			if (!File.Exists(file)) return Path.GetFileName(path).StartsWith("CanvasLevel_") ? null : new GameObject(Path.GetFileName(path), true) { m_placeholder = true };
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
			{
				// {"same": "<path>"}: the same prefab as the one at that path (one map in several stage folders).
				if (doc.RootElement.TryGetProperty("same", out JsonElement same)) return LoadPrefab(same.GetString());
				var links = new List<Action<GameObject>>();
				GameObject root = Build(doc.RootElement, null, links);
				// The file's values first, then blanks for the references it leaves null (no stray blank children).
				GameObject[] built = root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
				foreach (GameObject go in built) go.m_placeholder = true;
				foreach (var link in links) link(root);
				foreach (GameObject go in built) foreach (Component c in go.m_components.ToArray()) Placeholders.Fill(c, 1);
				// A reference the file sets to null stays empty, as one left None in the editor.
				foreach (var link in links) if (s_nulls.Contains(link)) link(root);
				return root;
			}
		}

		static GameObject Build(JsonElement e, Transform parent, List<Action<GameObject>> links)
		{
			var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", true) { m_layout = true };
			if (parent != null) { go.transform.m_parent = parent; parent.m_children.Add(go.transform); }
			if (e.TryGetProperty("pos", out JsonElement p)) go.transform.localPosition = Vec(p);
			if (e.TryGetProperty("active", out JsonElement a)) go.m_activeSelf = a.GetBoolean();
			if (e.TryGetProperty("components", out JsonElement comps))
				foreach (JsonProperty cp in comps.EnumerateObject())
				{
					Type t = FindType(cp.Name);
					Component c = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(t);
					foreach (JsonProperty fp in cp.Value.EnumerateObject())
					{
						FieldInfo f = t.GetField(fp.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
						PropertyInfo pr = f == null ? t.GetProperty(fp.Name) : null;   // e.g. RectTransform.sizeDelta, localScale
						JsonElement v = fp.Value.Clone();
						if (v.ValueKind == JsonValueKind.Object) links.Add(root => Listen((Events.UnityEventBase)(f != null ? f.GetValue(c) : pr.GetValue(c)), v, root));
						else links.Add(root => { if (f != null) f.SetValue(c, Value(v, f.FieldType, root)); else pr.SetValue(c, Value(v, pr.PropertyType, root)); });
						if (v.ValueKind == JsonValueKind.Null || InScene(v, f?.FieldType)) s_nulls.Add(links[links.Count - 1]);
					}
				}
			if (e.TryGetProperty("children", out JsonElement ch))
				foreach (JsonElement c in ch.EnumerateArray()) Build(c, go.transform, links);
			return go;
		}

		// The game's and the stand-ins' types as loaded beside this engine (a test runs them in a load context of their own).
		static Type FindType(string name) => System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Layout).Assembly).Assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
			?? throw new ArgumentException("layout: unknown component " + name);

		static Vector3 Vec(JsonElement p) { var v = p.EnumerateArray().Select(x => x.GetSingle()).ToArray(); return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0); }

		// The target's method of that name taking the argument: an object one for a path, else a value.
		static void Listen(Events.UnityEventBase ev, JsonElement v, GameObject root)
		{
			string[] call = v.GetProperty("method").GetString().Split('.');
			Component target = root.transform.Find(v.GetProperty("target").GetString().Substring(1)).GetComponent(FindType(call[0]));
			if (!v.TryGetProperty("arg", out JsonElement a)) { ev.AddPersistentCall(target, call[1], new object[0]); return; }
			bool byPath = a.ValueKind == JsonValueKind.String && a.GetString().StartsWith("/");
			ParameterInfo p = target.GetType().GetMethods().Where(m => m.Name == call[1] && m.GetParameters().Length == 1)
				.Select(m => m.GetParameters()[0]).First(q => typeof(Object).IsAssignableFrom(q.ParameterType) == byPath);
			ev.AddPersistentCall(target, call[1], new[] { Value(a, p.ParameterType, root) });
		}

		static readonly HashSet<Action<GameObject>> s_nulls = new HashSet<Action<GameObject>>();

		static bool InScene(JsonElement v, Type t) => v.ValueKind == JsonValueKind.String && !v.GetString().StartsWith("/") && typeof(Object).IsAssignableFrom(t);

		/// <summary>A scene root's links to the other roots' objects, once the scene is built.</summary>
		internal static void LinkScene(GameObject root, string path)
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(Resources.root, path + ".layout.json"))))
				LinkScene(doc.RootElement, root.transform);
		}

		static void LinkScene(JsonElement e, Transform at)
		{
			if (e.TryGetProperty("components", out JsonElement comps))
				foreach (JsonProperty cp in comps.EnumerateObject())
					foreach (JsonProperty fp in cp.Value.EnumerateObject())
					{
						Type t = FindType(cp.Name);
						FieldInfo f = t.GetField(fp.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
						if (f == null || !InScene(fp.Value, f.FieldType)) continue;
						string[] parts = fp.Value.GetString().Split('/', 2);
						GameObject other = Player.s_objects.FirstOrDefault(g => !g.m_destroyed && g.transform.m_parent == null && g.name == parts[0]);
						if (other != null) f.SetValue(at.GetComponent(t), Linked(other.transform.Find(parts[1]), f.FieldType));
					}
			if (e.TryGetProperty("children", out JsonElement ch))
			{
				int i = 0;
				foreach (JsonElement c in ch.EnumerateArray()) LinkScene(c, at.GetChild(i++));
			}
		}

		static object Linked(Transform target, Type t) => t == typeof(GameObject) ? target.gameObject : t == typeof(Transform) ? (object)target : target.GetComponent(t);

		static object Value(JsonElement v, Type t, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null || InScene(v, t)) return null;
			if (v.ValueKind == JsonValueKind.String && v.GetString().StartsWith("/"))
				return Linked(root.transform.Find(v.GetString().Substring(1)), t);
			if (v.ValueKind == JsonValueKind.Array && t != typeof(Vector3) && t != typeof(Vector2))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = v.EnumerateArray().Select(x => Value(x, et, root)).ToList();
				IList list = t.IsArray ? (IList)Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < items.Count; i++) { if (t.IsArray) list[i] = items[i]; else list.Add(items[i]); }
				return list;
			}
			if (t == typeof(Vector3)) return Vec(v);
			if (t == typeof(Vector2)) return (Vector2)Vec(v);
			if (t.IsEnum) return Enum.Parse(t, v.ToString());
			return Convert.ChangeType(v.ToString(), t, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
