namespace Briralix.Polygon2d
{
	/// <summary>
	/// Opens the win menu in the given sharing status.
	/// </summary>
	public class ShowWinMenuSignal
	{
		public readonly GameEnums.SharingMenuStatus Status;

		public ShowWinMenuSignal(GameEnums.SharingMenuStatus status)
		{
			Status = status;
		}
	}
}
