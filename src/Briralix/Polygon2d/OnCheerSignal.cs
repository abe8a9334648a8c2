namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload: show a cheer line.
	/// </summary>
	public class OnCheerSignal
	{
	}
}
