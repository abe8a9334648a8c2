using System;

namespace Briralix.Polygon2d
{
	/// <summary>
	/// Asks for the image data to be saved, then calls Callback; Finish is true when the viewer is being left.
	/// </summary>
	public class SaveDataSignal
	{
		public readonly Action Callback;
		public readonly bool Finish;

		public SaveDataSignal(Action callback, bool finish = false)
		{
			Callback = callback;
			Finish = finish;
		}
	}
}
