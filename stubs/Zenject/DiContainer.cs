// Replacement for Zenject (dependency injection): the container, its bindings and [Inject] field/property/method/constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
	public class DiContainer
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
		private readonly List<Binding> _nonLazy = new List<Binding>();
		private readonly List<object> _injectQueue = new List<object>();
		private readonly HashSet<object> _injected = new HashSet<object>(ReferenceEqualityComparer.Instance);
		private bool _signalsInstalled;
		private SignalBus _signalBus;

		public DiContainer(DiContainer parentContainer = null, Transform defaultParent = null)
		{
			ParentContainer = parentContainer;
			DefaultParent = defaultParent;
		}

		public DiContainer ParentContainer { get; private set; }

		public Transform DefaultParent { get; private set; }

		internal SignalBus SignalBus
		{
			get
			{
				if (_signalBus == null && SignalsInstalled)
					_signalBus = new SignalBus(ParentContainer == null ? null : ParentContainer.SignalBus);
				return _signalBus;
			}
		}

		internal SignalBus LocalSignalBus
		{
			get { return _signalBus; }
		}

		private bool SignalsInstalled
		{
			get { return _signalsInstalled || (ParentContainer != null && ParentContainer.SignalsInstalled); }
		}

		internal void InstallSignalBus()
		{
			_signalsInstalled = true;
		}

		public Binding BindInterfacesAndSelfTo<T>()
		{
			return Bind(typeof(T), new[] { typeof(T) }.Concat(typeof(T).GetInterfaces()));
		}

		public Binding BindInstance<T>(T instance)
		{
			return Bind(typeof(T), new[] { typeof(T) }).FromInstance(instance);
		}

		internal Binding Bind(Type concrete, IEnumerable<Type> contracts)
		{
			var binding = new Binding(this, concrete);
			foreach (var contract in contracts)
			{
				if (!_bindings.ContainsKey(contract))
					_bindings[contract] = new List<Binding>();
				_bindings[contract].Add(binding);
			}
			return binding;
		}

		internal void AddNonLazy(Binding binding)
		{
			_nonLazy.Add(binding);
		}

		public DeclareSignalBinder DeclareSignal<TSignal>()
		{
			return new DeclareSignalBinder(SignalBus.Declare(typeof(TSignal)));
		}

		public void QueueForInject(object instance)
		{
			_injectQueue.Add(instance);
		}

		public T Resolve<T>()
		{
			return (T)Resolve(typeof(T), false, null);
		}

		public T TryResolve<T>()
		{
			return (T)Resolve(typeof(T), true, null);
		}

		internal object Resolve(Type type, bool optional, string into)
		{
			if (type == typeof(DiContainer))
				return this;
			if (type == typeof(SignalBus) && SignalBus != null)
				return SignalBus;
			List<Binding> bindings;
			for (var container = this; container != null; container = container.ParentContainer)
				if (container._bindings.TryGetValue(type, out bindings))
					return bindings[0].Get();
			if (optional)
				return null;
			throw new ZenjectException("Unable to resolve '" + type.FullName + "'" + (into == null ? "" : " while injecting into " + into) + ": it is not bound");
		}

		internal List<T> ResolveLocalAll<T>()
		{
			List<Binding> bindings;
			if (!_bindings.TryGetValue(typeof(T), out bindings))
				return new List<T>();
			return bindings.Select(b => b.Get()).Where(i => i != null).Distinct(ReferenceEqualityComparer.Instance).Cast<T>().ToList();
		}

		internal void ResolveRoots()
		{
			for (var i = 0; i < _injectQueue.Count; i++)
				if (!_injected.Contains(_injectQueue[i]))
					Inject(_injectQueue[i]);
			_injectQueue.Clear();
			foreach (var binding in _nonLazy)
				binding.Get();
		}

		public void Inject(object injectable)
		{
			_injected.Add(injectable);
			var types = new List<Type>();
			for (var t = injectable.GetType(); t != null && t != typeof(object); t = t.BaseType)
				types.Insert(0, t);
			foreach (var type in types)
			{
				foreach (var field in type.GetFields(Members))
				{
					var attribute = field.GetCustomAttribute<InjectAttribute>();
					var value = attribute == null ? null : Resolve(field.FieldType, attribute.Optional, type.Name + "." + field.Name);
					if (value != null)
						field.SetValue(injectable, value);
				}
				foreach (var property in type.GetProperties(Members))
				{
					var attribute = property.GetCustomAttribute<InjectAttribute>();
					var value = attribute == null ? null : Resolve(property.PropertyType, attribute.Optional, type.Name + "." + property.Name);
					if (value != null)
						property.SetValue(injectable, value);
				}
			}
			foreach (var type in types)
				foreach (var method in type.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute))))
					method.Invoke(injectable, ResolveParameters(method, type.Name + "." + method.Name));
		}

		internal object[] ResolveParameters(MethodBase method, string into)
		{
			return method.GetParameters().Select(p => Resolve(p.ParameterType, p.HasDefaultValue || p.GetCustomAttribute<InjectAttribute>()?.Optional == true, into + "(" + p.Name + ")")).ToArray();
		}

		internal void InjectGameObject(GameObject gameObject)
		{
			foreach (var component in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
				Inject(component);
		}
	}

	public class Binding
	{
		private enum Source
		{
			New,
			Instance,
			NewGameObject,
			Prefab
		}

		private readonly DiContainer _container;
		private readonly Type _concrete;
		private Source _source;
		private object _instance;
		private string _resourcePath;

		internal Binding(DiContainer container, Type concrete)
		{
			_container = container;
			_concrete = concrete;
		}

		public Binding FromInstance(object instance)
		{
			_source = Source.Instance;
			_instance = instance;
			if (instance != null)
				_container.QueueForInject(instance);
			return this;
		}

		public Binding FromNewComponentOnNewGameObject()
		{
			_source = Source.NewGameObject;
			return this;
		}

		public Binding FromComponentInNewPrefabResource(string resourcePath)
		{
			_source = Source.Prefab;
			_resourcePath = resourcePath;
			return this;
		}

		public Binding AsSingle()
		{
			// Sets no scope: each binding builds one instance and keeps it, so every binding acts
			// as single, while Zenject's default without a scope is transient, with a new instance
			// per resolve.
			return this;
		}

		public Binding NonLazy()
		{
			_container.AddNonLazy(this);
			return this;
		}

		internal object Get()
		{
			if (_instance != null || _source == Source.Instance)
				return _instance;
			if (_source == Source.New)
			{
				// Takes the public constructor with the most parameters and ignores [Inject] on
				// constructors, which Zenject uses to choose among several.
				var constructor = _concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
				_instance = constructor.Invoke(_container.ResolveParameters(constructor, _concrete.Name));
				_container.Inject(_instance);
				return _instance;
			}
			GameObject gameObject;
			if (_source == Source.NewGameObject)
			{
				gameObject = new GameObject(_concrete.Name);
				gameObject.SetActive(false);
				gameObject.transform.SetParent(_container.DefaultParent, false);
				_instance = gameObject.AddComponent(_concrete);
			}
			else
			{
				var prefab = Resources.Load<GameObject>(_resourcePath);
				var wasActive = prefab.activeSelf;
				prefab.SetActive(false);
				gameObject = Object.Instantiate(prefab, _container.DefaultParent);
				prefab.SetActive(wasActive);
				var component = gameObject.GetComponent(_concrete);
				_instance = component != null ? component : gameObject.AddComponent(_concrete);
			}
			_container.InjectGameObject(gameObject);
			gameObject.SetActive(true);
			return _instance;
		}
	}
}
