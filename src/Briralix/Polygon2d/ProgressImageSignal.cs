namespace Briralix.Polygon2d
{
	/// <summary>
	/// Carries the share of the image's area that is coloured, from 0 to 1.
	/// </summary>
	public class ProgressImageSignal
	{
		public readonly float Progress;

		public ProgressImageSignal(float progress)
		{
			Progress = progress;
		}
	}
}
