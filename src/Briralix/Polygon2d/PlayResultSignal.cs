namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload: play a result animation.
	/// </summary>
	public class PlayResultSignal
	{
	}
}
