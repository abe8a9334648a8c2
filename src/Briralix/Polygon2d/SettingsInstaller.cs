/*
 * Declares the settings toggle signals for hiding completed items, green mode and sync enabling,
 * each allowed to fire without a subscriber.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class SettingsInstaller : MonoInstaller<SettingsInstaller>
	{
		public override void InstallBindings()
		{
			Container.DeclareSignal<HideCompletedToggleSignal>().OptionalSubscriber();
			Container.DeclareSignal<GreenModeToggleSignal>().OptionalSubscriber();
			Container.DeclareSignal<SyncEnableToggleSignal>().OptionalSubscriber();
		}
	}
}
