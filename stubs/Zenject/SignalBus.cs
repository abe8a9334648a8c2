// Replacement for Zenject (dependency injection): SignalBus with declarations, subscriptions and firing, seen from child containers too.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
	public static class SignalBusInstaller
	{
		public static void Install(DiContainer container)
		{
			container.InstallSignalBus();
		}
	}

	/// <summary>
	/// Only OptionalSubscriber is offered here, whereas Zenject's binder also has
	/// RequireSubscriber, RunAsync and RunSync.
	/// </summary>
	public class DeclareSignalBinder
	{
		private readonly SignalDeclaration _declaration;

		internal DeclareSignalBinder(SignalDeclaration declaration)
		{
			_declaration = declaration;
		}

		public DeclareSignalBinder OptionalSubscriber()
		{
			_declaration.Optional = true;
			return this;
		}
	}

	internal class SignalDeclaration
	{
		public Type Type;
		public bool Optional;
		public readonly List<SignalSubscription> Subscriptions = new List<SignalSubscription>();
	}

	internal class SignalSubscription
	{
		public SignalDeclaration Declaration;
		public object Callback;
		public Action<object> Handler;
	}

	public class SignalBus
	{
		private readonly SignalBus _parent;
		private readonly Dictionary<Type, SignalDeclaration> _declarations = new Dictionary<Type, SignalDeclaration>();
		private readonly List<SignalSubscription> _subscriptions = new List<SignalSubscription>();

		internal SignalBus(SignalBus parent)
		{
			_parent = parent;
		}

		internal SignalDeclaration Declare(Type type)
		{
			if (_declarations.ContainsKey(type))
				throw new ZenjectException("Signal '" + type.FullName + "' is declared twice in the same container");
			return _declarations[type] = new SignalDeclaration { Type = type };
		}

		private SignalDeclaration Find(Type type)
		{
			SignalDeclaration declaration;
			return _declarations.TryGetValue(type, out declaration) ? declaration : _parent == null ? null : _parent.Find(type);
		}

		private SignalDeclaration Get(Type type)
		{
			var declaration = Find(type);
			if (declaration == null)
				throw new ZenjectException("Signal '" + type.FullName + "' is used but was never declared (DeclareSignal)");
			return declaration;
		}

		public void Fire<TSignal>()
		{
			Get(typeof(TSignal));
			Fire(Activator.CreateInstance<TSignal>());
		}

		public void Fire<TSignal>(TSignal signal)
		{
			Fire((object)signal);
		}

		public void Fire(object signal)
		{
			var declaration = Get(signal.GetType());
			if (declaration.Subscriptions.Count == 0 && !declaration.Optional)
				Debug.LogError("Fired signal '" + declaration.Type.FullName + "' but it has no subscriber (declare it with OptionalSubscriber() if that is intended)");
			// This stub always delivers synchronously, in the caller's frame; Zenject can also
			// defer delivery when a signal is declared with RunAsync.
			foreach (var subscription in declaration.Subscriptions.ToArray())
				subscription.Handler(signal);
		}

		public void TryFire<TSignal>()
		{
			if (Find(typeof(TSignal)) != null)
				Fire<TSignal>();
		}

		public void TryFire(object signal)
		{
			if (Find(signal.GetType()) != null)
				Fire(signal);
		}

		public void Subscribe<TSignal>(Action callback)
		{
			Subscribe(typeof(TSignal), callback, s => callback());
		}

		public void Subscribe<TSignal>(Action<TSignal> callback)
		{
			Subscribe(typeof(TSignal), callback, s => callback((TSignal)s));
		}

		private void Subscribe(Type type, object callback, Action<object> handler)
		{
			var subscription = new SignalSubscription { Declaration = Get(type), Callback = callback, Handler = handler };
			subscription.Declaration.Subscriptions.Add(subscription);
			_subscriptions.Add(subscription);
		}

		public void Unsubscribe<TSignal>(Action callback)
		{
			Unsubscribe(typeof(TSignal), callback, true);
		}

		public void Unsubscribe<TSignal>(Action<TSignal> callback)
		{
			Unsubscribe(typeof(TSignal), callback, true);
		}

		public void TryUnsubscribe<TSignal>(Action callback)
		{
			Unsubscribe(typeof(TSignal), callback, false);
		}

		public void TryUnsubscribe<TSignal>(Action<TSignal> callback)
		{
			Unsubscribe(typeof(TSignal), callback, false);
		}

		private void Unsubscribe(Type type, object callback, bool required)
		{
			var declaration = Find(type);
			var subscription = declaration == null ? null : declaration.Subscriptions.FirstOrDefault(s => s.Callback.Equals(callback));
			if (subscription == null && required)
				throw new ZenjectException("Unsubscribe from signal '" + type.FullName + "' that has no such subscription");
			if (subscription == null)
				return;
			declaration.Subscriptions.Remove(subscription);
			_subscriptions.Remove(subscription);
		}

		internal void LateDispose()
		{
			foreach (var subscription in _subscriptions)
				subscription.Declaration.Subscriptions.Remove(subscription);
			_subscriptions.Clear();
		}
	}
}
