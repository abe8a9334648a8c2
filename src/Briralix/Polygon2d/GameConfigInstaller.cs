/*
 * Asset-based installer that exposes the GameConfig object assigned in the inspector to the
 * container.
 */
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
	[CreateAssetMenu(fileName = "GameConfigInstaller", menuName = "Installers/GameConfigInstaller")]
	public class GameConfigInstaller : ScriptableObjectInstaller<GameConfigInstaller>
	{
		public GameConfig GameConfig;

		public override void InstallBindings()
		{
			// NonLazy makes this binding resolve at container startup.
			Container.BindInstance(GameConfig).NonLazy();
		}
	}
}
