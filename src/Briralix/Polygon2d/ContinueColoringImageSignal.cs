namespace Briralix.Polygon2d
{
	/// <summary>
	/// Answer of the result screen: Continue is true to keep colouring, false to restart the image.
	/// </summary>
	public class ContinueColoringImageSignal
	{
		public readonly bool Continue;

		public ContinueColoringImageSignal(bool isContinue)
		{
			Continue = isContinue;
		}
	}
}
