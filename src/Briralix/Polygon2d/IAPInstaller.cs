/*
 * Registers the in-app purchase managers from their static instances, along with the subscription
 * result banner. The banner is reused if live or else spawned from its prefab resource. The
 * installer also declares the subscription outcome signals (success, start, error and cancel) and
 * the IAP initialization signal, each allowed to fire with no subscriber.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class IAPInstaller : MonoInstaller<IAPInstaller>
	{
		public override void InstallBindings()
		{
			Container.BindInterfacesAndSelfTo<IAPManager>().FromInstance(IAPManager.Instance).AsSingle();
			Container.QueueForInject(IAPManager.Instance);
			
			Container.BindInterfacesAndSelfTo<IAPNativeManager>().FromInstance(IAPNativeManager.Instance).AsSingle();
			Container.QueueForInject(IAPNativeManager.Instance);
			
			// A live banner is bound and queued for injection. A prefab-built banner is injected
			// by Zenject, and NonLazy makes it exist at startup.
			if (UISubscriptionResultBanner.Instance != null)
			{
				Container.BindInterfacesAndSelfTo<UISubscriptionResultBanner>().FromInstance(UISubscriptionResultBanner.Instance).AsSingle();
				Container.QueueForInject(UISubscriptionResultBanner.Instance);
			}
			else
				Container.BindInterfacesAndSelfTo<UISubscriptionResultBanner>().FromComponentInNewPrefabResource("UISubscriptionResultBanner").AsSingle().NonLazy();
			
			Container.DeclareSignal<OnBuySubscriptionSuccessfulSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnBuySubscriptionSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnBuySubscriptionErrorSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnBuySubscriptionCancelSignal>().OptionalSubscriber();
			Container.DeclareSignal<IAPInitializeSignal>().OptionalSubscriber();
		}
	}
}
