/*
 * Registers one AdsManager in the Zenject container, either the existing AdsManager.Instance or a
 * new one built from the "UIAdsManager" prefab resource, and declares the ad signals. An existing
 * instance is created outside the container, so QueueForInject still fills its own injected
 * members.
 */
using UnityEngine;
using Zenject;

public class AdsInstaller : MonoInstaller<AdsInstaller>
{
    public override void InstallBindings()
    {
        if (AdsManager.Instance != null)
        {
            Container.BindInterfacesAndSelfTo<AdsManager>().FromInstance(AdsManager.Instance).AsSingle();
            Container.QueueForInject(AdsManager.Instance);
        }
        else
        {
            Container.BindInterfacesAndSelfTo<AdsManager>()
                .FromComponentInNewPrefabResource("UIAdsManager")
                .AsSingle();
        }


        // OptionalSubscriber lets these ad signals be fired while no one is subscribed to them.
        Container.DeclareSignal<OnRewardedVideoLoadedSignal>().OptionalSubscriber();
        Container.DeclareSignal<OnRewardedVideoShowSignal>().OptionalSubscriber();
        Container.DeclareSignal<OnInterstitialClosedSignal>().OptionalSubscriber();
        Container.DeclareSignal<AdsBannerViewSignal>().OptionalSubscriber();
    }
}
