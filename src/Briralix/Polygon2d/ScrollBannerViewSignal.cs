namespace Briralix.Polygon2d
{
	/// <summary>
	/// Show is true when the scroll banner comes into view, false when it leaves.
	/// </summary>
	public class ScrollBannerViewSignal
	{
		public readonly bool Show;

		public ScrollBannerViewSignal(bool show)
		{
			Show = show;
		}
	}
}
