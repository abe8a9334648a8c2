// Stand-in for the Unity engine's events (UnityEngine.Events): UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		/// <summary>
		/// Only runtime listeners exist here. Unity events also call persistent listeners set in
		/// the Inspector.
		/// </summary>
		protected readonly List<Delegate> _listeners = new List<Delegate>();

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		protected void Add(Delegate call)
		{
			_listeners.Add(call);
		}

		protected void Remove(Delegate call)
		{
			_listeners.Remove(call);
		}

		protected Delegate[] Calls()
		{
			return _listeners.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);

		public void RemoveListener(UnityAction call) => Remove(call);

		public void Invoke()
		{
			foreach (var call in Calls())
			{
				((UnityAction)call)();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);

		public void RemoveListener(UnityAction<T0> call) => Remove(call);

		public void Invoke(T0 arg0)
		{
			foreach (var call in Calls())
			{
				((UnityAction<T0>)call)(arg0);
			}
		}
	}
}
