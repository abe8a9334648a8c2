namespace Briralix.Polygon2d
{
	/// <summary>
	/// Plays the viewer's tweens; Full is false for the first part and true once the splash has hidden.
	/// </summary>
	public class PlayViewerTweenSignal
	{
		public readonly bool Full;

		public PlayViewerTweenSignal(bool full)
		{
			Full = full;
		}
	}
}
