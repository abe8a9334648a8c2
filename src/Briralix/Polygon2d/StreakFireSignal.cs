namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload for the streak fire.
	/// </summary>
	public class StreakFireSignal
	{
	}
}
