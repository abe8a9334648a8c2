/*
 * Declares the main menu's signals for image unlock checks, news reading, sync start and finish,
 * tab opening and streak fire. It also creates user reporting and cloud handling components on new
 * GameObjects at startup.
 */
using Briralix.CloudHelper;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
	public class MainMenuInstaller : MonoInstaller<MainMenuInstaller>
	{
		public override void InstallBindings()
		{
			Container.DeclareSignal<CheckUnlockedImageSignal>().OptionalSubscriber();
			Container.DeclareSignal<ReadNewsSignal>().OptionalSubscriber();
			Container.DeclareSignal<SyncStartSignal>().OptionalSubscriber();
			Container.DeclareSignal<SyncFinishSignal>().OptionalSubscriber();

			Container.DeclareSignal<OpenMainTabPageSignal>().OptionalSubscriber();
			Container.DeclareSignal<StreakFireSignal>().OptionalSubscriber();
			
			// Both components are built by Zenject, so their injection needs no QueueForInject.
			Container.BindInterfacesAndSelfTo<UserReportingScript>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			
			Container.BindInterfacesAndSelfTo<CloudHandler>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
		}
	}
}
