namespace Briralix.Polygon2d
{
	/// <summary>
	/// Raised when an asset image has finished initializing.
	/// </summary>
	public class InitializeAssetImageSignal
	{
		public readonly AssetImage AssetImage;

		public InitializeAssetImageSignal(AssetImage assetImage)
		{
			AssetImage = assetImage;
		}
	}
}
