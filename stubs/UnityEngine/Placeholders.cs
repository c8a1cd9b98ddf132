// Stand-in for the missing scenes, prefabs and art: blank objects, components and assets that let the game's
// scripts run where Unity would have deserialized content made in the editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		const int MaxDepth = 3, ArrayCount = 3;
		static int s_depth;

		/// <summary>A blank child; one made to fill a field lies a level deeper in blanks than its owner (grow 1).</summary>
		internal static GameObject Child(Transform parent, string name, int grow = 0)
		{
			var go = new GameObject(name, parent.gameObject.m_asset) { m_placeholder = true, m_blankDepth = parent.gameObject.m_blankDepth + grow };
			go.transform.SetParent(parent, false);
			return go;
		}

		internal static bool Serialized(FieldInfo f, bool forFill)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return false;
			if (forFill && f.IsDefined(typeof(HideInInspector))) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField));
		}

		/// <summary>Unity's serializer never leaves a [Serializable] class field null: it makes one.</summary>
		internal static void Serializables(Component c)
		{
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (Serialized(f, false) && ft.IsClass && ft.IsSerializable && !ft.IsArray && !ft.IsGenericType && ft != typeof(string)
						&& !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && f.GetValue(c) == null && ft.GetConstructor(Type.EmptyTypes) != null)
						f.SetValue(c, Activator.CreateInstance(ft));
					// Nor a serialized array or List<T> (hidden ones too): it is empty.
					else if (Serialized(f, false) && f.GetValue(c) == null && Listable(ft))
						f.SetValue(c, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
				}
		}

		static bool Listable(Type t)
		{
			Type e = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			return e != null && (e.IsValueType || e == typeof(string) || typeof(Object).IsAssignableFrom(e) || e.IsSerializable) && !e.IsArray && !e.IsGenericType;
		}
		static bool Blankable(Type t) => typeof(Object).IsAssignableFrom(t) && !t.IsAbstract;
		static bool Plain(Type t) => t == typeof(string) || t.IsPrimitive;

		/// <summary>Gives a component's null serialized references blank objects, as an editor-made scene would.</summary>
		internal static void Fill(Component c, int unused)
		{
			// Nor on a blank that blanks made: a blank's blank popup would grow blanks without end (PopupBase.m_curChild).
			if (s_depth >= MaxDepth || c.gameObject.m_blankDepth >= MaxDepth) return;
			s_depth++;
			try
			{
				for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Serialized(f, true)) FillField(c, f);
			}
			finally { s_depth--; }
		}

		static void FillField(Component c, FieldInfo f)
		{
			Type t = f.FieldType;
			object v = f.GetValue(c);
			if (t == typeof(string)) { if (v == null) f.SetValue(c, ""); return; }
			if (Blankable(t)) { if (!(v is Object o) || o == null) f.SetValue(c, Blank(t, f.Name, c, true)); return; }
			Type e = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (e == null || !(Blankable(e) || Plain(e)) || (v is ICollection col && col.Count > 0)) return;
			IList list = t.IsArray ? (IList)Array.CreateInstance(e, ArrayCount) : (IList)Activator.CreateInstance(t);
			for (int i = 0; i < ArrayCount; i++)
			{
				object item = e == typeof(string) ? "" : e.IsPrimitive ? Activator.CreateInstance(e) : Blank(e, f.Name + i, c, false);
				if (t.IsArray) list[i] = item; else list.Add(item);
			}
			f.SetValue(c, list);
		}

		static object Blank(Type t, string name, Component owner, bool single)
		{
			if (t == typeof(GameObject)) return Child(owner.transform, name, 1);
			if (typeof(Component).IsAssignableFrom(t))
			{
				if (typeof(Transform).IsAssignableFrom(t)) return Child(owner.transform, name, 1).transform;
				// A link to another of the owner's own kind (a popup's child popup) is set by the game, not the scene.
				if (t.IsInstanceOfType(owner)) return null;
				// A reference to the scene's own game object of that type, where the tree already has one.
				if (single && t.Assembly != typeof(Object).Assembly)
					foreach (Component existing in owner.transform.root.gameObject.GetComponentsInChildren<Component>(true))
						if (t.IsInstanceOfType(existing) && existing != owner) return existing;
				if (s_depth >= MaxDepth) return null;
				return Child(owner.transform, name, 1).AddComponent(t);
			}
			return Asset(t, name);
		}

		internal static Object Asset(Type t, string name)
		{
			var o = (Object)Activator.CreateInstance(t, true);
			o.name = name;
			return o;
		}
	}
}
