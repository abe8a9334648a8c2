/*
 * Provides the paid banner manager as one shared service and declares the banner scroll signal.
 * The manager comes from its live instance, or else from the "UIPaidBanner" prefab resource.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class BannersInstaller : MonoInstaller<BannersInstaller>
	{
		public override void InstallBindings()
		{
			if (UIPaidBannerManager.Instance != null)
			{
				Container.BindInterfacesAndSelfTo<UIPaidBannerManager>().FromInstance(UIPaidBannerManager.Instance).AsSingle();
				Container.QueueForInject(UIPaidBannerManager.Instance);
			}
			else
				Container.BindInterfacesAndSelfTo<UIPaidBannerManager>().FromComponentInNewPrefabResource("UIPaidBanner").AsSingle().NonLazy();
			
			Container.DeclareSignal<ScrollBannerViewSignal>().OptionalSubscriber();
		}
	}
}
