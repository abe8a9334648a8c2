namespace Briralix.Polygon2d
{
	/// <summary>
	/// Signal with no payload, raised when the cloud sync ends.
	/// </summary>
	public class SyncFinishSignal
	{
	}
}
