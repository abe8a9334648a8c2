namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload: stop the colouring replay.
	/// </summary>
	public class ColoringReplayStopSignal
	{
	}
}
