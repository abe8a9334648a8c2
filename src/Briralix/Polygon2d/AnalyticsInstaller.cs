/*
 * Registers the analytics and Zendesk managers as single container services and declares the
 * Zendesk message-count signal. Each manager reuses its live instance when one exists.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class AnalyticsInstaller : MonoInstaller<AnalyticsInstaller>
	{
		public override void InstallBindings()
		{
			// A live instance is bound as-is and queued so its [Inject] members get filled.
			// Otherwise Zenject builds the component on a new GameObject and injects it itself,
			// and NonLazy creates it at startup.
			if ( AnalyticsManager.Instance != null )
			{
				Container.BindInterfacesAndSelfTo<AnalyticsManager>().FromInstance(AnalyticsManager.Instance).AsSingle();
				Container.QueueForInject(AnalyticsManager.Instance);
			}
			else
				Container.BindInterfacesAndSelfTo<AnalyticsManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

			if (ZendeskManager.Instance != null)
			{
				Container.BindInterfacesAndSelfTo<ZendeskManager>().FromInstance(ZendeskManager.Instance).AsSingle();
				Container.QueueForInject(ZendeskManager.Instance);
			}
			else
				Container.BindInterfacesAndSelfTo<ZendeskManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			
			Container.DeclareSignal<OnZendeskMessageCountUpdateSignal>().OptionalSubscriber();
		}
	}
}
