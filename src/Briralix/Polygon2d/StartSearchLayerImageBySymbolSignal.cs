namespace Briralix.Polygon2d
{
	/// <summary>
	/// Carries the symbol and the region of it that was found, to start showing where it is.
	/// </summary>
	public class StartSearchLayerImageBySymbolSignal
	{
		public readonly LayerSymbolItem SymbolItem;
		public readonly LayerImageItem ImageItem;

		public StartSearchLayerImageBySymbolSignal(LayerSymbolItem symbolItem, LayerImageItem imageItem)
		{
			SymbolItem = symbolItem;
			ImageItem = imageItem;
		}
	}
}
