// Stand-in for the Unity engine (UnityEngine): the engine's serialization rules, used to clone objects for Instantiate
// (references inside the copied hierarchy point to the copies) and to fill empty serialized references with blank
// placeholders (a child GameObject holding the wanted component) so that screens open without scene files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const int PlaceholderDepth = 6;
		private static readonly Dictionary<(Type, bool), FieldInfo[]> s_fields = new Dictionary<(Type, bool), FieldInfo[]>();
		private static readonly Type[] s_engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform) };

		// Unity serializes public or [SerializeField] fields of serializable types; the engine's own stand-in types
		// (this assembly) keep their state in plain fields, so all of theirs are copied when strict is false.
		internal static FieldInfo[] SerializedFields(Type type, bool strict)
		{
			if (!s_fields.TryGetValue((type, strict), out FieldInfo[] fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && !s_engineBases.Contains(t) && !IsSystem(t); t = t.BaseType)
				{
					bool engine = t.Assembly == typeof(Object).Assembly;
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || (engine && !strict)) && IsSerializable(f.FieldType, true))
						{
							list.Add(f);
						}
					}
				}
				fields = list.ToArray();
				s_fields[(type, strict)] = fields;
			}
			return fields;
		}

		private static bool IsSystem(Type t) { return t.Namespace != null && t.Namespace.StartsWith("System"); }

		private static bool IsSerializable(Type t, bool collections)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return collections && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return collections && IsSerializable(t.GetGenericArguments()[0], false);
			}
			if (IsSystem(t) || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t))
			{
				return false;
			}
			return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
		}

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(source, map, parent == null ? SceneManager.s_active : null);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Transform t)
				{
					((Transform)pair.Value).CopyFrom(t);
				}
				else if (pair.Key is Component c)
				{
					CopyFields(c, pair.Value, map, 0);
				}
			}
			clone.name = source.name + "(Clone)";
			if (parent != null)
			{
				clone.transform._parent = parent;
				parent._children.Add(clone.transform);
			}
			if (worldPositionStays)
			{
				clone.transform.position = source.transform.position;
				clone.transform.rotation = source.transform.rotation;
			}
			if (position.HasValue)
			{
				clone.transform.position = position.Value;
				clone.transform.rotation = rotation.Value;
			}
			foreach (Object value in map.Values.ToArray())
			{
				if (value is Component c && !(value is Transform))
				{
					if (!c._gameObject._isPlaceholder)
					{
						Fill(c, 0);
					}
					if (c is MonoBehaviour mb)
					{
						Lifecycle.s_behaviours.Add(mb);
					}
				}
			}
			if (clone.activeInHierarchy)
			{
				Lifecycle.ActivateTree(clone);
			}
			return map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, SceneData scene)
		{
			GameObject go = new GameObject(source.name, scene);
			go._activeSelf = source._activeSelf;
			go._isPlaceholder = source._isPlaceholder;
			go.tag = source.tag;
			go.layer = source.layer;
			if (source.transform is RectTransform)
			{
				Lifecycle.ReplaceTransform(go);
			}
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source._components.Skip(1))
			{
				Component copy = (Component)Create(c.GetType());
				copy._gameObject = go;
				if (c is Behaviour b)
				{
					((Behaviour)copy)._enabled = b._enabled;
				}
				go._components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform._children)
			{
				GameObject childCopy = CloneTree(child.gameObject, map, null);
				childCopy.transform._parent = go.transform;
				go.transform._children.Add(childCopy.transform);
			}
			return go;
		}

		private static object Create(Type type)
		{
			return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
		}

		private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType(), false))
			{
				f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
			}
		}

		private static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			// A struct is returned as it stands, so an Object reference or array inside a
			// serializable struct still points at the original's, unlike Unity, whose Instantiate
			// also remaps and copies the serialized data inside structs.
			if (value == null || value is string || type.IsValueType)
			{
				return value;
			}
			if (value is Object o)
			{
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			if (value is Array array)
			{
				Type element = type.GetElementType();
				Array copy = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), element, map, depth), i);
				}
				return copy;
			}
			if (value is IList list)
			{
				Type element = type.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, element, map, depth));
				}
				return copy;
			}
			if (depth > 10)
			{
				return null;
			}
			object instance = Create(value.GetType());
			CopyFields(value, instance, map, depth + 1);
			return instance;
		}

		internal static void Fill(Component c, int depth)
		{
			if (depth < PlaceholderDepth)
			{
				FillObject(c, c, depth, 0);
			}
		}

		private static void FillObject(object target, Component owner, int depth, int nesting)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType(), true))
			{
				object value = f.GetValue(target);
				if (value is Object o ? !o : value == null)
				{
					object blank = Blank(f.FieldType, owner, f.Name, depth, nesting);
					if (blank != null)
					{
						f.SetValue(target, blank);
					}
				}
			}
		}

		private static object Blank(Type type, Component owner, string name, int depth, int nesting)
		{
			if (type == typeof(string))
			{
				return string.Empty;
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (type == typeof(GameObject))
			{
				return Placeholder(owner, name, null, depth).gameObject;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				return Concrete(type) == null ? null : Placeholder(owner, name, Concrete(type), depth);
			}
			// A texture is left empty, as scenes leave the RawImages that the code loads pictures into.
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (type.IsAbstract || typeof(ScriptableObject).IsAssignableFrom(type) || typeof(Texture).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
				{
					return null;
				}
				Object asset = (Object)Activator.CreateInstance(type);
				asset.name = name.TrimStart('_');
				return asset;
			}
			if (type.IsValueType || nesting >= 10 || !IsSerializable(type, false) || type.GetConstructor(Type.EmptyTypes) == null)
			{
				return null;
			}
			object instance = Activator.CreateInstance(type);
			FillObject(instance, owner, depth, nesting + 1);
			return instance;
		}

		// An abstract type (e.g. MaskableGraphic) stands for its first concrete subclass by name in its own assembly (e.g. Image).
		internal static Type Concrete(Type type)
		{
			if (type.ContainsGenericParameters || type.IsInterface)
			{
				return null;
			}
			if (!type.IsAbstract)
			{
				return type;
			}
			return type.Assembly.GetTypes()
				.Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
				.OrderBy(t => t.Name).FirstOrDefault();
		}

		private static Component Placeholder(Component owner, string name, Type type, int depth)
		{
			GameObject go = new GameObject(name.TrimStart('_'), (SceneData)null);
			go._isPlaceholder = true;
			if (owner.transform is RectTransform || type == typeof(RectTransform))
			{
				Lifecycle.ReplaceTransform(go);
			}
			go.transform._parent = owner.transform;
			owner.transform._children.Add(go.transform);
			return type == null || typeof(Transform).IsAssignableFrom(type) ? go.transform : Lifecycle.AddComponent(go, type, depth + 1, true);
		}
	}
}
