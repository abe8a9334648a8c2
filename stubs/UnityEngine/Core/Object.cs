// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object
// (name, instance id, destroyed-equals-null semantics, Instantiate, Destroy, DontDestroyOnLoad, FindObjectOfType).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextInstanceId;

		private int _instanceId = ++s_nextInstanceId;
		private string _name = string.Empty;
		internal bool _destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return _name; }
		internal virtual void SetName(string value) { _name = value; }

		public int GetInstanceID() { return _instanceId; }

		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy._instanceId = ++s_nextInstanceId;
			return copy;
		}

		internal virtual void DestroyNow() { _destroyed = true; }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, false, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if ((object)obj != null)
			{
				EngineLoop.QueueDestroy(obj, Time.time + t);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj)
			{
				obj.DestroyNow();
			}
		}

		/// <summary>
		/// A child object moves its root out of the scene here; Unity only logs a warning for
		/// objects that are not roots and leaves them where they are.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go)
			{
				go.transform.root.gameObject._scene = SceneManager.DontDestroyOnLoadScene;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
		}

		/// <summary>
		/// Only components are collected, so asking for typeof(GameObject) gives an empty array
		/// here, while Unity returns the active game objects.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.s_all.ToArray())
			{
				if (go.activeInHierarchy)
				{
					foreach (Component c in go._components)
					{
						if (type.IsInstanceOfType(c))
						{
							found.Add(c);
						}
					}
				}
			}
			return found.ToArray();
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x._destroyed;
			bool yNull = (object)y == null || y._destroyed;
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return (object)exists != null && !exists._destroyed; }

		public override bool Equals(object other) { return other is Object o ? this == o : other == null && _destroyed; }

		public override int GetHashCode() { return _instanceId; }

		public override string ToString() { return string.Format("{0} ({1})", name, GetType().FullName); }
	}
}
