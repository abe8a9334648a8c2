/*
 * Registers the audio manager as one shared service and declares the play and stop clip signals.
 * It reuses a live instance, or else spawns the manager from the "AudioManager" prefab resource.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class AudioInstaller : MonoInstaller<AudioInstaller>
	{
		public override void InstallBindings()
		{
			if (AudioManager.Instance != null)
			{
				Container.BindInterfacesAndSelfTo<AudioManager>().FromInstance(AudioManager.Instance).AsSingle();
				Container.QueueForInject(AudioManager.Instance);
			}
			else
				Container.BindInterfacesAndSelfTo<AudioManager>().FromComponentInNewPrefabResource("AudioManager").AsSingle().NonLazy();

			// OptionalSubscriber lets these signals fire with no listener.
			Container.DeclareSignal<OnPlayAudioClipSignal>().OptionalSubscriber();
			Container.DeclareSignal<OnStopAudioClipSignal>().OptionalSubscriber();
		}
	}
}
