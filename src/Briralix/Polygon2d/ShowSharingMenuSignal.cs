/*
 * Signal payload that carries the sharing-menu status to show, fixed when constructed.
 */
namespace Briralix.Polygon2d
{
    public class ShowSharingMenuSignal
    {
        public readonly GameEnums.SharingMenuStatus Status;

        public ShowSharingMenuSignal(GameEnums.SharingMenuStatus status)
        {
            Status = status;
        }
    }
}
