// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour (enabled state, coroutines).
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

		internal override string GetName() { return _gameObject.name; }
		internal override void SetName(string value) { _gameObject.name = value; }

		public bool CompareTag(string value) { return _gameObject.CompareTag(value); }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(System.Type type) { return _gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>() { return _gameObject.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return _gameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.SendMessage(methodName, value, options); }

		internal override void DestroyNow() { Lifecycle.DestroyComponent(this); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					Lifecycle.EnabledChanged(this);
				}
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && _gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _onEnableCalled;
		internal bool _started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Lifecycle.StartCoroutine(this, routine); }

		public void StopCoroutine(Coroutine routine) { Lifecycle.StopCoroutine(this, routine, null); }

		public void StopCoroutine(IEnumerator routine) { Lifecycle.StopCoroutine(this, null, routine); }

		public void StopAllCoroutines() { Lifecycle.StopCoroutine(this, null, null, true); }
	}
}
