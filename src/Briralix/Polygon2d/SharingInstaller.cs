/*
 * Declares the sharing and win menu signals, with and without an image, and the zoom-in and
 * zoom-out signals with their finished counterparts. Each uses OptionalSubscriber, so firing one
 * with no listener is allowed.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class SharingInstaller : MonoInstaller<SharingInstaller>
	{
		public override void InstallBindings()
		{
			Container.DeclareSignal<ShowSharingMenuSignal>().OptionalSubscriber();
			Container.DeclareSignal<ShowWinMenuSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnSharingZoominFinishedSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnSharingZoomoutFinishedSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnSharingZoominSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnSharingZoomoutSignal>().OptionalSubscriber();
			Container.DeclareSignal<ShowSharingMenuWithImageSignal>().OptionalSubscriber();
			Container.DeclareSignal<ShowWinMenuWithImageSignal>().OptionalSubscriber();
		}
	}
}
