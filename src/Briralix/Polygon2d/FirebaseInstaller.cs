/*
 * Binds the remote config, Firebase and Branch managers from their static instances, plus a
 * container-built database manager. All are created at startup, and the Firebase initialization
 * signal is declared.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class FirebaseInstaller : MonoInstaller<FirebaseInstaller>
	{
		public override void InstallBindings()
		{
			// Each static instance is queued for injection, because Zenject did not create it and
			// would not otherwise fill its [Inject] members.
			Container.BindInterfacesAndSelfTo<RemoteConfigManager>().FromInstance(RemoteConfigManager.Instance).AsSingle().NonLazy();
			Container.QueueForInject(RemoteConfigManager.Instance);
			
			Container.BindInterfacesAndSelfTo<FirebaseManager>().FromInstance(FirebaseManager.Instance).AsSingle().NonLazy();
			Container.QueueForInject(FirebaseManager.Instance);
			
			Container.BindInterfacesAndSelfTo<BranchManager>().FromInstance(BranchManager.Instance).AsSingle().NonLazy();
			Container.QueueForInject(BranchManager.Instance);
			
			Container.BindInterfacesAndSelfTo<DatabaseManager>().AsSingle().NonLazy();
			
			Container.DeclareSignal<FirebaseInitializeSignal>().OptionalSubscriber();
		}
	}
}
