/*
 * Startup installer that creates the initialization manager eagerly and binds the IAP managers
 * from their static instances. It declares the IAP and GDPR initialization signals and shows a
 * GDPR window when consent is not stored as true.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class InitializeInstaller : MonoInstaller<InitializeInstaller>
	{
		public override void InstallBindings()
		{
			Container.BindInterfacesAndSelfTo<InitializeManager>().AsSingle().NonLazy();
			
			Container.BindInterfacesAndSelfTo<IAPManager>().FromInstance(IAPManager.Instance).AsSingle();
			Container.QueueForInject(IAPManager.Instance);
			
			Container.BindInterfacesAndSelfTo<IAPNativeManager>().FromInstance(IAPNativeManager.Instance).AsSingle();
			Container.QueueForInject(IAPNativeManager.Instance);
			
			Container.DeclareSignal<IAPInitializeSignal>().OptionalSubscriber();
			Container.DeclareSignal<GdprInitializeSignal>().OptionalSubscriber();

			// A missing gdpr preference reads as false, so the window is spawned whenever the flag
			// is false or absent.
			if (!UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.gdpr, false))
			{
				Container.BindInterfacesAndSelfTo<UIGdprWindow>().FromComponentInNewPrefabResource("UIGdprWindow").AsSingle().NonLazy();
			}
		}
	}
}
