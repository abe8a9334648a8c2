using System;

namespace Briralix.Polygon2d
{
	/// <summary>
	/// Selects a symbol; CanUseChecker runs the action it is given once the symbol may be used.
	/// </summary>
	public class SetSymbolSignal
	{
		public readonly LayerSymbolItem SymbolItem;
		public readonly Action<Action> CanUseChecker;

		public SetSymbolSignal(LayerSymbolItem symbolItem, Action<Action> canUseChecker)
		{
			SymbolItem = symbolItem;
			CanUseChecker = canUseChecker;
		}
	}
}
