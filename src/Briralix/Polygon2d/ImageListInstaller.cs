/*
 * Sets up the image list screen: a container-built screen manager and a premium image banner
 * spawned from its prefab resource at startup. It also declares optional-subscriber signals for
 * item enable, selection, drag start and end, image loading, progress and screenshot updates, and
 * continued coloring.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class ImageListInstaller : MonoInstaller<ImageListInstaller>
	{
		public override void InstallBindings()
		{
			Container.BindInterfacesAndSelfTo<ScreenManager>().AsSingle();
			// Each container run instantiates a new banner prefab, since no existing instance is
			// checked.
			Container.BindInterfacesAndSelfTo<UIPremiumImageBanner>().FromComponentInNewPrefabResource("UIPremiumImageBanner").AsSingle().NonLazy();
			
			Container.DeclareSignal<OnUIImageEnableSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnUIImageListEndDragSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnUIImageListStartDragSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnUIImageItemSelectSignal>().OptionalSubscriber();

			Container.DeclareSignal<ContinueColoringImageSignal>().OptionalSubscriber();
			Container.DeclareSignal<ProgressImageUpdateSignal>().OptionalSubscriber();
			Container.DeclareSignal<ScreenshotImageUpdateSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnUIImageLoadImageSignal>().OptionalSubscriber();
		}
	}
}
