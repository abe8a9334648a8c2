// Stand-in for the Unity engine (UnityEngine): the MonoBehaviour lifecycle (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy found by name), activation, destruction and the coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			if (!s_methods.TryGetValue((type, name), out MethodInfo method))
			{
				int parameters = name == "OnApplicationPause" || name == "OnApplicationFocus" ? 1 : 0;
				for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition);
				}
				s_methods[(type, name)] = method;
			}
			return method;
		}

		internal static object Invoke(object target, string name, object argument = null)
		{
			MethodInfo method = Find(target.GetType(), name);
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		/// <summary>
		/// [DisallowMultipleComponent] is not checked, so a second instance is always added; Unity
		/// logs an error and returns null instead.
		/// </summary>
		internal static Component AddComponent(GameObject go, Type type, int depth, bool fill)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
				{
					if (required != null && required != type && go.GetComponent(required) == null && Cloner.Concrete(required) != null)
					{
						AddComponent(go, Cloner.Concrete(required), depth, fill);
					}
				}
			}
			if (type == typeof(Transform))
			{
				return go.transform;
			}
			if (type == typeof(RectTransform))
			{
				return ReplaceTransform(go);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = go;
			go._components.Add(c);
			if (fill)
			{
				Cloner.Fill(c, depth);
			}
			if (c is MonoBehaviour mb)
			{
				s_behaviours.Add(mb);
				if (go.activeInHierarchy)
				{
					Activate(mb);
				}
			}
			return c;
		}

		internal static RectTransform ReplaceTransform(GameObject go)
		{
			Transform old = go.transform;
			if (old is RectTransform existing)
			{
				return existing;
			}
			RectTransform r = new RectTransform();
			r._gameObject = go;
			r.CopyFrom(old);
			r._parent = old._parent;
			if (old._parent != null)
			{
				old._parent._children[old._parent._children.IndexOf(old)] = r;
			}
			foreach (Transform child in old._children)
			{
				child._parent = r;
				r._children.Add(child);
			}
			go._components[0] = r;
			old._destroyed = true;
			return r;
		}

		// Held while a scene is being built: Unity runs Awake/OnEnable only once the whole scene exists.
		internal static int s_holdActivation;

		internal static void Activate(MonoBehaviour mb)
		{
			if (s_holdActivation > 0)
			{
				return;
			}
			if (!mb._awoken)
			{
				mb._awoken = true;
				Invoke(mb, "Awake");
			}
			if (mb && mb._enabled && !mb._onEnableCalled && mb._gameObject.activeInHierarchy)
			{
				mb._onEnableCalled = true;
				Invoke(mb, "OnEnable");
			}
		}

		internal static void HierarchyChanged(GameObject go, bool wasActive)
		{
			bool active = go.activeInHierarchy;
			if (active && !wasActive)
			{
				ActivateTree(go);
			}
			else if (!active && wasActive)
			{
				DeactivateTree(go);
			}
		}

		internal static void ActivateTree(GameObject go)
		{
			foreach (Component c in go._components.ToArray())
			{
				if (c is MonoBehaviour mb && mb && go.activeInHierarchy)
				{
					Activate(mb);
				}
			}
			foreach (Transform child in go.transform._children.ToArray())
			{
				if (child.gameObject.activeInHierarchy)
				{
					ActivateTree(child.gameObject);
				}
			}
		}

		private static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go._components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					StopCoroutine(mb, null, null, true);
					if (mb._onEnableCalled)
					{
						mb._onEnableCalled = false;
						Invoke(mb, "OnDisable");
					}
				}
			}
			foreach (Transform child in go.transform._children.ToArray())
			{
				if (child.gameObject._activeSelf)
				{
					DeactivateTree(child.gameObject);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour mb)
			{
				if (mb._enabled && mb._awoken && !mb._onEnableCalled && mb._gameObject.activeInHierarchy)
				{
					mb._onEnableCalled = true;
					Invoke(mb, "OnEnable");
				}
				else if (!mb._enabled && mb._onEnableCalled)
				{
					mb._onEnableCalled = false;
					Invoke(mb, "OnDisable");
				}
			}
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go._destroyed)
			{
				return;
			}
			if (go.activeInHierarchy)
			{
				DeactivateTree(go);
			}
			Transform parent = go.transform._parent;
			if (parent != null)
			{
				parent._children.Remove(go.transform);
			}
			DestroyTree(go);
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform._children.ToArray())
			{
				DestroyTree(child.gameObject);
			}
			foreach (Component c in go._components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					StopCoroutine(mb, null, null, true);
					s_behaviours.Remove(mb);
					if (mb._awoken)
					{
						Invoke(mb, "OnDestroy");
					}
				}
				c._destroyed = true;
			}
			go._destroyed = true;
			GameObject.s_all.Remove(go);
		}

		/// <summary>
		/// A Transform is not refused: it is taken out of the owner's component list like any other
		/// component, while Unity logs an error and keeps the Transform.
		/// </summary>
		internal static void DestroyComponent(Component c)
		{
			if (c._destroyed)
			{
				return;
			}
			if (c is MonoBehaviour mb)
			{
				StopCoroutine(mb, null, null, true);
				s_behaviours.Remove(mb);
				if (mb._onEnableCalled)
				{
					mb._onEnableCalled = false;
					Invoke(mb, "OnDisable");
				}
				if (mb._awoken)
				{
					Invoke(mb, "OnDestroy");
				}
			}
			c._gameObject._components.Remove(c);
			c._destroyed = true;
		}

		internal static void RunStarts()
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb && !mb._started && mb._onEnableCalled)
				{
					mb._started = true;
					if (Invoke(mb, "Start") is IEnumerator routine && mb._gameObject.activeInHierarchy)
					{
						mb.StartCoroutine(routine);
					}
				}
			}
		}

		internal static void RunAll(string method)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb && mb._started && mb._onEnableCalled && Find(mb.GetType(), method) != null)
				{
					Invoke(mb, method);
				}
			}
		}

		internal static void SendToAll(string method, object argument)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb && mb._onEnableCalled)
				{
					Invoke(mb, method, argument);
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner._gameObject.activeInHierarchy)
			{
				Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", owner.name));
				return null;
			}
			Coroutine co = new Coroutine(owner, routine);
			s_coroutines.Add(co);
			Step(co, false);
			return co;
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator, bool all = false)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co._owner == owner && (all || (routine != null && co == routine) || (enumerator != null && co._routine == enumerator)))
				{
					Finish(co);
				}
			}
		}

		private static void Finish(Coroutine co)
		{
			co._done = true;
			s_coroutines.Remove(co);
		}

		private static void Step(Coroutine co, bool endOfFrame)
		{
			co._waitingOn = null;
			co._stepFrame = EngineLoop.FrameCount;
			co._stepAtEndOfFrame = endOfFrame;
			while (!co._done)
			{
				IEnumerator top = co._stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co._done)
				{
					return;
				}
				if (!moved)
				{
					co._stack.Pop();
					if (co._stack.Count == 0)
					{
						Finish(co);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co._stack.Push(nested);
					continue;
				}
				co._waitingOn = current;
				if (current is WaitForSeconds wait)
				{
					co._resumeAt = Time.time + wait._seconds;
				}
				return;
			}
		}

		private static bool Ready(Coroutine co, bool endOfFrame)
		{
			object waiting = co._waitingOn;
			if (waiting is WaitForEndOfFrame)
			{
				return endOfFrame && (co._stepFrame < EngineLoop.FrameCount || !co._stepAtEndOfFrame);
			}
			if (endOfFrame || co._stepFrame >= EngineLoop.FrameCount)
			{
				return false;
			}
			if (waiting is WaitForSeconds)
			{
				return Time.time >= co._resumeAt;
			}
			if (waiting is Coroutine other)
			{
				return other._done;
			}
			if (waiting is AsyncOperation operation)
			{
				return operation.isDone;
			}
			return true;
		}

		internal static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co._done)
				{
					continue;
				}
				if (!co._owner || !co._owner._gameObject.activeInHierarchy)
				{
					Finish(co);
				}
				else if (Ready(co, endOfFrame))
				{
					Step(co, endOfFrame);
				}
			}
		}
	}
}
