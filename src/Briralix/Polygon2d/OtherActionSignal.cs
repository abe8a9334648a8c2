namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload, raised when the player acts on the image.
	/// </summary>
	public class OtherActionSignal
	{
	}
}
