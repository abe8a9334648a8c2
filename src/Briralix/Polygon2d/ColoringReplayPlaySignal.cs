namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload: play the colouring replay of the current image.
	/// </summary>
	public class ColoringReplayPlaySignal
	{
	}
}
