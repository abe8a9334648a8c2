/*
 * Binds the file and storage managers as single services that Zenject constructs on first resolve.
 */
using Zenject;

namespace Briralix.Polygon2d
{
	public class FileManagerInstaller : MonoInstaller<FileManagerInstaller>
	{
		public override void InstallBindings()
		{
			Container.BindInterfacesAndSelfTo<FileManager>().AsSingle();
			Container.BindInterfacesAndSelfTo<StorageManager>().AsSingle();
		}
	}
}
