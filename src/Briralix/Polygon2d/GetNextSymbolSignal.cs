using System;

namespace Briralix.Polygon2d
{
	/// <summary>
	/// Asks the asset image for the next unfinished symbol; the answer is handed to Callback.
	/// </summary>
	public class GetNextSymbolSignal
	{
		public readonly Action<LayerSymbolItem> Callback;

		public GetNextSymbolSignal(Action<LayerSymbolItem> callback)
		{
			Callback = callback;
		}
	}
}
