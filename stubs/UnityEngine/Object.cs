// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, Transform, RectTransform)
// with a real hierarchy, Unity's destroyed-equals-null rule and deep-copy Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_name = "";
		internal bool m_destroyed;
		static int s_nextId;
		readonly int m_id = ++s_nextId;

		public virtual string name { get { return m_name; } set { m_name = value; } }
		public int GetInstanceID() => m_id;
		public override string ToString() => name + " (" + GetType().Name + ")";

		static bool IsNull(Object o) => o is null || o.m_destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
		public override int GetHashCode() => m_id;

		public static void Destroy(Object o) { Player.Destroy(o, 0); }
		public static void Destroy(Object o, float t) { Player.Destroy(o, t); }
		public static void DestroyImmediate(Object o) { Player.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is Component c ? c.gameObject : o as GameObject;
			// The root of a child's hierarchy is marked here; Unity's DontDestroyOnLoad works only
			// on root objects and warns for others.
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Player.Clone(original, null, false);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Player.Clone(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Player.Clone(original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T o = (T)Player.Clone(original, parent, false);
			Transform t = o is Component c ? c.transform : (o as GameObject)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
		public static Object Instantiate(Object original) => Player.Clone(original, null, false);

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in Player.s_objects.ToArray())
				if (!go.m_destroyed && go.activeInHierarchy)
				{
					if (type.IsInstanceOfType(go)) list.Add(go);
					foreach (Component c in go.m_components)
						if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) list.Add(c);
				}
			return list.ToArray();
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal RectTransform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_placeholder;   // a blank object standing in for missing scene/prefab content
		internal int m_blankDepth;     // how many blanks made to fill fields lie above it (and it)
		internal bool m_layout;        // built from a layout file: its components are the file's, nothing is added on demand
		internal bool m_asset;         // a prefab: no lifecycle until instantiated
		internal bool m_dontDestroy;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_asset = asset;
			m_transform = new RectTransform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (!asset) Player.s_objects.Add(this);
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool CompareTag(string t) => tag == t;
		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			Player.Refresh(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return m_transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			Placeholders.Serializables(c);
			if (m_placeholder) Placeholders.Fill(c, 1);
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_type) == null) AddComponent(r.m_type);
			Player.Refresh(this);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			// On a blank not built from a layout file, a missing component is added and returned;
			// Unity's GetComponent never adds one and gives null.
			if (m_placeholder && !m_layout && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type)) return AddComponent(type);
			return null;
		}
		public T[] GetComponents<T>() => m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray();

		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool inactive, List<T> list)
		{
			if (!inactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_components) if (c is T t && !c.m_destroyed) list.Add(t);
			foreach (Transform ch in go.m_transform.m_children) Collect(ch.gameObject, inactive, list);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
				foreach (Component c in t.gameObject.m_components) if (c is T r && !c.m_destroyed) return r;
			return default(T);
		}

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && Player.CallMessage(mb, method, value)) found = true;
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		public static GameObject Find(string path)
		{
			string[] parts = path.Trim('/').Split('/');
			if (parts.Length == 1)
			{
				foreach (GameObject go in Player.s_objects)
					if (!go.m_destroyed && go.name == parts[0] && go.activeInHierarchy) return go;
			}
			else
			{
				foreach (GameObject go in Player.s_objects)
					if (!go.m_destroyed && go.transform.m_parent == null && go.name == parts[0] && go.activeInHierarchy)
					{
						Transform t = go.transform.Find(string.Join("/", parts.Skip(1)));
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
			}
			// Missing scene content: a blank object stands at that path.
			GameObject root = Player.s_objects.FirstOrDefault(g => !g.m_destroyed && g.transform.m_parent == null && g.name == parts[0]);
			if (root == null) { root = new GameObject(parts[0]); root.m_placeholder = true; }
			if (parts.Length == 1) return root;
			// Marking the root a blank lets Transform.Find create each missing child along the
			// path, so no path gives null here; Unity's Find returns null when nothing active
			// matches.
			root.m_placeholder = true;
			return root.transform.Find(string.Join("/", parts.Skip(1))).gameObject;
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.m_transform;
		public override string name { get { return m_gameObject?.name; } set { m_gameObject.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public bool CompareTag(string t) => m_gameObject.CompareTag(t);
		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
		public void SendMessage(string method) { m_gameObject.SendMessage(method); }
		public void SendMessage(string method, object value) { m_gameObject.SendMessage(method, value); }
		public void SendMessage(string method, SendMessageOptions options) { m_gameObject.SendMessage(method, options); }
		public void SendMessage(string method, object value, SendMessageOptions options) { m_gameObject.SendMessage(method, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled
		{
			get { return m_enabled; }
			set { if (m_enabled == value) return; m_enabled = value; if (m_gameObject != null) Player.Refresh(m_gameObject); }
		}
		public bool isActiveAndEnabled => m_enabled && m_gameObject.activeInHierarchy;
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root => m_parent == null ? this : m_parent.root;
		public int childCount => m_children.Count;
		public Transform GetChild(int i) => m_children[i];
		public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
		/// <summary>
		/// A root always gives 0 here; Unity gives its index among the scene's root objects.
		/// </summary>
		public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
		public void SetSiblingIndex(int i) { if (m_parent == null) return; m_parent.m_children.Remove(this); m_parent.m_children.Insert(Mathf.Clamp(i, 0, m_parent.m_children.Count), this); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			m_parent?.m_children.Remove(this);
			m_parent = p;
			p?.m_children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (p != null && p.gameObject.m_asset != gameObject.m_asset) Player.Adopt(gameObject, p.gameObject.m_asset);
			Player.Refresh(gameObject);
		}
		static float Div(float a, float b) => b == 0 ? a : a / b;
		public void DetachChildren() { foreach (Transform t in m_children.ToArray()) t.SetParent(null); }

		public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
		public Quaternion rotation
		{
			get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
			set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}
		/// <summary>
		/// Moves in world space; Unity's Translate(Vector3) moves along the object's own axes, as
		/// Space.Self is its default.
		/// </summary>
		public void Translate(Vector3 d) { position += d; }
		public void Rotate(Vector3 e) { localRotation = localRotation * Quaternion.Euler(e); }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = t.m_children.FirstOrDefault(c => c.name == part && !c.m_destroyed);
				if (next == null)
				{
					// Under a blank, a missing child is made instead of giving null as Unity's
					// Find does.
					if (!t.gameObject.m_placeholder) return null;
					next = Placeholders.Child(t, part).transform;
				}
				t = next;
			}
			return t;
		}
		public Transform FindChild(string path) => Find(path);
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
	}

	// Every GameObject carries a RectTransform, so UI code finds one wherever it looks.
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition
		{
			// Plain localPosition here; Unity measures anchoredPosition from the anchor reference
			// point, which depends on the anchors, the pivot and the parent's size.
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		/// <summary>
		/// Stored values with no link to sizeDelta or anchoredPosition, unlike Unity, where setting
		/// an offset changes both.
		/// </summary>
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }
		/// <summary>
		/// Built from pivot and sizeDelta only; Unity's rect also counts the stretch between
		/// anchorMin and anchorMax over the parent's rect. Example: pivot (0.5, 0.5) and sizeDelta
		/// (100, 100) give x = -50, y = -50, width 100, height 100.
		/// </summary>
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
		public void SetSizeWithCurrentAnchors(Axis axis, float size) { sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size); }
		public enum Axis { Horizontal, Vertical }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		internal Type m_type;
		public RequireComponent(Type t) { m_type = t; }
	}
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float a, float b) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
	[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute(float h = 0) { } }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
}
