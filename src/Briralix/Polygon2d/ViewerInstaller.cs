/*
 * Registers the viewer scene's services and signals in its Zenject container.
 * BindInterfacesAndSelfTo binds each service under its own type and every interface it implements,
 * and AsSingle makes one instance per container that every injector shares. Every signal the
 * viewer's code fires is declared here, because SignalBus.Fire fails on a signal that is not
 * declared in the container.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class ViewerInstaller : MonoInstaller<ViewerInstaller>
	{
		/// <summary>
		/// Zenject calls this once while it installs the scene context, before any binding is
		/// resolved.
		/// </summary>
		public override void InstallBindings()
		{
			// The viewer's plain services, one shared instance each; the viewer's screens,
			// cameras and the symbols panel are components of the scene itself.
			Container.BindInterfacesAndSelfTo<ViewerManager>().AsSingle().NonLazy();
			// This line and the ViewerManager line above use NonLazy, so the container builds both
			// at scene start even when nothing injects them. The four bindings below are built
			// only on first injection.
			Container.BindInterfacesAndSelfTo<ViewerCameraManager>().AsSingle().NonLazy();
			// Being shared, TutorialManager keeps one step counter for the whole viewer scene, so
			// every class that injects it sees the same tutorial step.
			Container.BindInterfacesAndSelfTo<TutorialManager>().AsSingle();
			Container.BindInterfacesAndSelfTo<VibroManager>().AsSingle();
			Container.BindInterfacesAndSelfTo<ScreenCaptureManager>().AsSingle();
			Container.BindInterfacesAndSelfTo<VideoRecorder>().AsSingle();

			// Picture, symbol, replay and result signals may fire with no subscriber.
			Container.DeclareSignal<InitializeAssetImageSignal>().OptionalSubscriber();
			Container.DeclareSignal<PlayViewerTweenSignal>().OptionalSubscriber();
			Container.DeclareSignal<SetSymbolSignal>().OptionalSubscriber();
			Container.DeclareSignal<UseSymbolSignal>().OptionalSubscriber();
			Container.DeclareSignal<OtherActionSignal>().OptionalSubscriber();
			Container.DeclareSignal<ActionLayerImageSignal>().OptionalSubscriber();
			Container.DeclareSignal<StartSearchLayerImageBySymbolSignal>().OptionalSubscriber();
			Container.DeclareSignal<FindLayerImageBySymbolSignal>().OptionalSubscriber();
			Container.DeclareSignal<GetNextSymbolSignal>().OptionalSubscriber();
			// TutorialManager fires this at the wand and fill-all steps, so the declaration must
			// stay while that code does.
			Container.DeclareSignal<AddMagicItemSignal>().OptionalSubscriber();
			Container.DeclareSignal<ProgressImageSignal>().OptionalSubscriber();
			Container.DeclareSignal<ProgressImageItemsSignal>().OptionalSubscriber();
			Container.DeclareSignal<ProgressSymbolSignal>().OptionalSubscriber();
			Container.DeclareSignal<CompleteImageSignal>().OptionalSubscriber();
			Container.DeclareSignal<CameraZoomSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnCheerSignal>().OptionalSubscriber();
			Container.DeclareSignal<PlayResultSignal>().OptionalSubscriber();
			Container.DeclareSignal<UnlockMusicSignal>().OptionalSubscriber();
			Container.DeclareSignal<ColoringReplayPlaySignal>().OptionalSubscriber();
			Container.DeclareSignal<ColoringReplayStopSignal>().OptionalSubscriber();
			Container.DeclareSignal<ColoringReplayFinishSignal>().OptionalSubscriber();
			Container.DeclareSignal<SaveDataSignal>().OptionalSubscriber();
			Container.DeclareSignal<EndViewerSignal>().OptionalSubscriber();
		}
	}
}
