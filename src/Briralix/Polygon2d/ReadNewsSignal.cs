namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload, raised when news are read.
	/// </summary>
	public class ReadNewsSignal
	{
	}
}
