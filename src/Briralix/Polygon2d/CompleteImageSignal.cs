namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload, raised when every region of the image is coloured.
	/// </summary>
	public class CompleteImageSignal
	{
	}
}
