/*
 * Registers the ads manager and the ad signals with Zenject. It reuses a live manager instance if
 * one exists, or builds one from a prefab.
 */
namespace Briralix.Polygon2d
{
    using UnityEngine;
    using Zenject;

    public class AdsInstaller : MonoInstaller<AdsInstaller>
    {
        public override void InstallBindings()
        {
            if (AdsManager.Instance != null)
            {
                Container.BindInterfacesAndSelfTo<AdsManager>().FromInstance(AdsManager.Instance).AsSingle();
                // Queued so the container still fills the [Inject] members of an instance it did
                // not create.
                Container.QueueForInject(AdsManager.Instance);
            }
            else
            {
                Container.BindInterfacesAndSelfTo<AdsManager>().FromComponentInNewPrefabResource("UIAdsManager").AsSingle();
            }

            // The optional subscriber setting lets these signals fire with no listener bound.
            Container.DeclareSignal<OnRewardedVideoLoadedSignal>().OptionalSubscriber();
            Container.DeclareSignal<OnRewardedVideoShowSignal>().OptionalSubscriber();
            Container.DeclareSignal<OnInterstitialClosedSignal>().OptionalSubscriber();
            Container.DeclareSignal<AdsBannerViewSignal>().OptionalSubscriber();
        }
    }
}
