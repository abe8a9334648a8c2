namespace Briralix.Polygon2d
{
	/// <summary>
	/// Carries the camera zoom coefficient; Force marks a zoom set directly by code (e.g. for a screenshot), not by the player.
	/// </summary>
	public class CameraZoomSignal
	{
		public readonly float ZoomCoef;
		public readonly bool Force;

		public CameraZoomSignal(float zoomCoef, bool force)
		{
			ZoomCoef = zoomCoef;
			Force = force;
		}
	}
}
