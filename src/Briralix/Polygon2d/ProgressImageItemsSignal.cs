namespace Briralix.Polygon2d
{
	/// <summary>
	/// Carries the share of completed regions of the image, from 0 to 1.
	/// </summary>
	public class ProgressImageItemsSignal
	{
		public readonly float Progress;

		public ProgressImageItemsSignal(float progress)
		{
			Progress = progress;
		}
	}
}
