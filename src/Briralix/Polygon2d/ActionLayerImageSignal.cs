using UnityEngine;

namespace Briralix.Polygon2d
{
	/// <summary>
	/// Asks the asset image to colour one region, from the given point, after the given delay in seconds.
	/// </summary>
	public class ActionLayerImageSignal
	{
		public readonly LayerImageItem ImageItem;
		public readonly Vector3 ClickPosition;
		public readonly float Delay;

		public ActionLayerImageSignal(LayerImageItem imageItem, Vector3 clickPosition, float delay)
		{
			ImageItem = imageItem;
			ClickPosition = clickPosition;
			Delay = delay;
		}
	}
}
