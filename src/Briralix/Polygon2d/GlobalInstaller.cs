/*
 * Sets up app-wide services: the signal bus, coroutine and scene helpers, localization, popups,
 * back button, runtime config, splash screen, connectivity, local pushes and fonts. Many come from
 * static instances; those passed to QueueForInject get their [Inject] members filled by the
 * container. A few are built by the container itself. The splash screen and the local pushes
 * manager reuse a live instance when present and are otherwise created at startup.
 */
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
	public class GlobalInstaller : MonoInstaller<GlobalInstaller>
	{
		public override void InstallBindings()
		{
			// Must come first, because every DeclareSignal call below needs the SignalBus this
			// installs.
			SignalBusInstaller.Install(Container);
			Container.BindInterfacesAndSelfTo<MonoBehaviourManager>().FromInstance(MonoBehaviourManager.Instance).AsSingle().NonLazy();
			Container.QueueForInject(MonoBehaviourManager.Instance);
			// A fresh GameObject carrying CoroutineManager is created at startup whenever this
			// installer runs.
			Container.BindInterfacesAndSelfTo<CoroutineManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<GlobalCoroutineManager>().FromInstance(GlobalCoroutineManager.Instance).AsSingle().NonLazy();
			
			Container.BindInterfacesAndSelfTo<SceneLoader>().FromInstance(SceneLoader.Instance).AsSingle();
			Container.QueueForInject(SceneLoader.Instance);
			
			// LocalizationWrapper.Instance creates the wrapper with new, so this queueing is what
			// fills its injected GameConfig, RuntimeGameConfig and LocalizationManager fields.
			Container.BindInterfacesAndSelfTo<Localization.LocalizationWrapper>().FromInstance(Localization.LocalizationWrapper.Instance).AsSingle();
			Container.QueueForInject(Localization.LocalizationWrapper.Instance);
			
			Container.BindInterfacesAndSelfTo<Briralix.Localization.LocalizationManager>().FromInstance(Briralix.Localization.LocalizationManager.Instance).AsSingle();
			Container.QueueForInject(Briralix.Localization.LocalizationManager.Instance);
			
			// The container constructs these two on first resolve, since they lack NonLazy.
			Container.BindInterfacesAndSelfTo<NativePopupManager>().AsSingle();
			Container.BindInterfacesAndSelfTo<BackButtonManager>().AsSingle();
			
			Container.BindInterfacesAndSelfTo<RuntimeGameConfig>().FromInstance(RuntimeGameConfig.Instance).AsSingle().NonLazy();
			Container.QueueForInject(RuntimeGameConfig.Instance);
			
			if (UISplashScreen.Instance != null)
			{
				Container.BindInterfacesAndSelfTo<UISplashScreen>().FromInstance(UISplashScreen.Instance).AsSingle();
				Container.QueueForInject(UISplashScreen.Instance);
			}
			else
				Container.BindInterfacesAndSelfTo<UISplashScreen>().FromComponentInNewPrefabResource("UISplashScreen").AsSingle().NonLazy();
			
			Container.BindInterfacesAndSelfTo<InternetManager>().FromInstance(InternetManager.Instance).AsSingle();
			Container.QueueForInject(InternetManager.Instance);
			// This signal has no OptionalSubscriber, so firing it with no subscriber falls under
			// the container's default missing-subscriber handling.
			Container.DeclareSignal<OnInternetConnectedSignal>();
			
			if (LocalPushesManager.Instance != null)
			{
				Container.BindInterfacesAndSelfTo<LocalPushesManager>().FromInstance(LocalPushesManager.Instance).AsSingle();
				Container.QueueForInject(LocalPushesManager.Instance);
			}
			else
				Container.BindInterfacesAndSelfTo<LocalPushesManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			
			Container.DeclareSignal<ReinitDailyNotificationsSignal>().OptionalSubscriber();
			Container.DeclareSignal<OpenMyWorksFromNotificationSignal>().OptionalSubscriber();
			
			Container.BindInterfacesAndSelfTo<FontsManager>().FromInstance(FontsManager.Instance).AsSingle();
			Container.QueueForInject(FontsManager.Instance);
		}
	}
}
