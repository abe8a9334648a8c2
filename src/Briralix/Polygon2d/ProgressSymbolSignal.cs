namespace Briralix.Polygon2d
{
	/// <summary>
	/// Carries a symbol's progress; Manual is true when the player's action caused it.
	/// </summary>
	public class ProgressSymbolSignal
	{
		public readonly LayerSymbolItem SymbolItem;
		public readonly float Progress;
		public readonly bool Manual;

		public ProgressSymbolSignal(LayerSymbolItem symbolItem, float progress, bool manual)
		{
			SymbolItem = symbolItem;
			Progress = progress;
			Manual = manual;
		}
	}
}
