// Stand-in for the Unity engine (UnityEngine): GameObject (components, activation, tag, layer, scene membership).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();

		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _isPlaceholder;
		internal SceneData _scene;
		private string _name;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, SceneManager.s_active) { }

		public GameObject(string name, params Type[] components) : this(name, SceneManager.s_active)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, SceneData scene)
		{
			_name = name;
			_scene = scene;
			Transform t = new Transform();
			t._gameObject = this;
			_components.Add(t);
			s_all.Add(this);
		}

		internal override string GetName() { return _name; }
		internal override void SetName(string value) { _name = value; }

		public Transform transform { get { return (Transform)_components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is stored here, and CompareTag only compares strings; Unity throws when a tag
		/// that is not defined in its tag list is assigned, and logs an error when CompareTag is
		/// given one.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for other
		/// values.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return _activeSelf; } }
		public Scene scene { get { return new Scene(transform.root.gameObject._scene); } }

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = transform._parent;
				return _activeSelf && (parent == null ? _scene != null : parent.gameObject.activeInHierarchy);
			}
		}

		internal bool IsAsset { get { return transform.root.gameObject._scene == null; } }

		public bool CompareTag(string value) { return tag == value; }

		public void SetActive(bool value)
		{
			if (value == _activeSelf)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			Lifecycle.HierarchyChanged(this, wasActive);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Lifecycle.AddComponent(this, componentType, 0, true);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component[] GetComponents(Type type) { return _components.Where(type.IsInstanceOfType).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

		public T[] GetComponentsInParent<T>(bool includeInactive) { return InParents(typeof(T), includeInactive).Cast<T>().ToArray(); }

		private IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !IsAsset)
			{
				yield break;
			}
			foreach (Component c in _components.ToArray())
			{
				if (type.IsInstanceOfType(c))
				{
					yield return c;
				}
			}
			foreach (Transform child in transform._children.ToArray())
			{
				foreach (Component c in child.gameObject.InChildren(type, includeInactive))
				{
					yield return c;
				}
			}
		}

		private IEnumerable<Component> InParents(Type type, bool includeInactive)
		{
			for (Transform t = transform; t != null; t = t._parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy || IsAsset)
				{
					foreach (Component c in t.gameObject._components.ToArray())
					{
						if (type.IsInstanceOfType(c))
						{
							yield return c;
						}
					}
				}
			}
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		/// <summary>
		/// The stub does not check whether the object is active, so the message reaches components
		/// of an inactive object; Unity sends no messages to inactive objects.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in _components.ToArray())
			{
				for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				{
					MethodInfo method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
					if (method != null)
					{
						method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value });
						received = true;
						break;
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
			}
		}

		internal override void DestroyNow() { Lifecycle.DestroyGameObject(this); }
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
