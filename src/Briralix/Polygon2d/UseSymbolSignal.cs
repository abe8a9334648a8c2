namespace Briralix.Polygon2d
{
	/// <summary>
	/// Raised when a symbol is used; Manual is true when the player used it.
	/// </summary>
	public class UseSymbolSignal
	{
		public readonly LayerSymbolItem SymbolItem;
		public readonly bool Manual;

		public UseSymbolSignal(LayerSymbolItem symbolItem, bool manual)
		{
			SymbolItem = symbolItem;
			Manual = manual;
		}
	}
}
