namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload, raised when the internet connection comes back.
	/// </summary>
	public class OnInternetConnectedSignal
	{
	}
}
