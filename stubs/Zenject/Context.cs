// Replacement for Zenject (dependency injection): the project context and scene contexts that install, inject, initialize, tick and dispose.
// Host API:
//   var pc = ProjectContext.Create(monoInstallers, scriptableObjectInstallers);   // installs now; lives across scenes (DontDestroyOnLoad)
//     or: var pc = new GameObject("ProjectContext").AddComponent<ProjectContext>(); pc.AddInstaller<GlobalInstaller>();
//         pc.ScriptableObjectInstallers.Add(gameConfigInstaller); pc.Install();
//   var sc = new GameObject("SceneContext").AddComponent<SceneContext>(); sc.AddInstaller<MainMenuInstaller>(); sc.Run();
//     Run: parent container = ProjectContext.Instance.Container; every MonoBehaviour under the active scene's root objects
//     (active or not; installers and contexts excepted) is bound by its own type and its interfaces and injected.
//     Run injects the scene's objects, then activates every root of the active scene, then runs Initialize from the Awake of
//     a last new root "SceneKernel" (destroyed after), so the order is as in Zenject: inject, Awake/OnEnable, Initialize, Start.
//     Inside SceneManager.SceneBuilder the engine holds Awake until the builder returns, so Initialize comes then; outside it
//     (tests) everything runs within Run (create the roots inactive then, so that Awake comes after injection).
//   Install the ProjectContext outside a SceneBuilder (before the first LoadScene): it initializes within Install.
//   Order on Install/Run: ScriptableObjectInstallers then Installers (InstallBindings), scene components bound, queued
//   objects and FromInstance objects injected, NonLazy bindings built, scene roots activated, IInitializable.Initialize
//   in binding order (installer bindings first, then scene components), ITickable from then on.
//   ITickable.Tick each frame from the context's Update; on the context's GameObject being destroyed, IDisposable.Dispose
//   then ILateDisposable.LateDispose (reverse binding order) and the container's signal subscriptions are dropped.
//   Objects made by FromNewComponentOnNewGameObject / FromComponentInNewPrefabResource are children of the project context, or scene roots.
//   pc.Container / sc.Container expose Resolve<T>(), TryResolve<T>(), Inject(x).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
	public abstract class Context : MonoBehaviour
	{
		public List<MonoInstaller> Installers = new List<MonoInstaller>();
		public List<ScriptableObjectInstaller> ScriptableObjectInstallers = new List<ScriptableObjectInstaller>();

		private List<ITickable> _tickables;
		private List<System.IDisposable> _disposables;
		private List<ILateDisposable> _lateDisposables;

		public DiContainer Container { get; private set; }

		public T AddInstaller<T>() where T : MonoInstaller
		{
			var installer = gameObject.AddComponent<T>();
			Installers.Add(installer);
			return installer;
		}

		protected void Build(DiContainer parentContainer, GameObject[] sceneRoots)
		{
			var sceneComponents = sceneRoots.SelectMany(root => root.GetComponentsInChildren<MonoBehaviour>(true))
				.Where(component => !(component is MonoInstaller) && !(component is Context)).ToList();
			// As in Zenject, what a scene context creates stands at the scene root.
			Container = new DiContainer(parentContainer, this is ProjectContext ? transform : null);
			foreach (var installer in ScriptableObjectInstallers)
			{
				Container.Inject(installer);
				installer.InstallBindings();
			}
			foreach (var installer in Installers)
			{
				Container.Inject(installer);
				installer.InstallBindings();
			}
			foreach (var component in sceneComponents)
				Container.Bind(component.GetType(), new[] { component.GetType() }.Concat(component.GetType().GetInterfaces())).FromInstance(component);
			Container.ResolveRoots();
			foreach (var root in sceneRoots)
				root.SetActive(true);
		}

		internal void Initialize()
		{
			_tickables = Container.ResolveLocalAll<ITickable>();
			_disposables = Container.ResolveLocalAll<System.IDisposable>();
			_lateDisposables = Container.ResolveLocalAll<ILateDisposable>();
			foreach (var initializable in Container.ResolveLocalAll<IInitializable>())
				initializable.Initialize();
		}

		protected void Update()
		{
			if (_tickables != null)
				foreach (var tickable in _tickables)
					tickable.Tick();
		}

		protected virtual void OnDestroy()
		{
			if (_disposables == null)
				return;
			for (var i = _disposables.Count - 1; i >= 0; i--)
				_disposables[i].Dispose();
			for (var i = _lateDisposables.Count - 1; i >= 0; i--)
				_lateDisposables[i].LateDispose();
			if (Container.LocalSignalBus != null)
				Container.LocalSignalBus.LateDispose();
			_tickables = null;
			_disposables = null;
		}
	}

	public class ProjectContext : Context
	{
		public static ProjectContext Instance { get; private set; }

		public static ProjectContext Create(IEnumerable<MonoInstaller> installers, IEnumerable<ScriptableObjectInstaller> scriptableObjectInstallers)
		{
			var context = new GameObject("ProjectContext").AddComponent<ProjectContext>();
			context.Installers.AddRange(installers);
			context.ScriptableObjectInstallers.AddRange(scriptableObjectInstallers);
			context.Install();
			return context;
		}

		public void Install()
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);
			Build(null, new GameObject[0]);
			Initialize();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (Instance == this)
				Instance = null;
		}
	}

	public class SceneContext : Context
	{
		public void Run()
		{
			Build(ProjectContext.Instance == null ? null : ProjectContext.Instance.Container, SceneManager.GetActiveScene().GetRootGameObjects());
			var kernel = new GameObject("SceneKernel");
			kernel.SetActive(false);
			kernel.AddComponent<SceneKernel>().Context = this;
			kernel.SetActive(true);
		}
	}

	internal class SceneKernel : MonoBehaviour
	{
		internal SceneContext Context;

		private void Awake()
		{
			Context.Initialize();
			Destroy(gameObject);
		}
	}
}
