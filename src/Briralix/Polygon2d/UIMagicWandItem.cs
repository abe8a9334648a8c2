/*
 * A count booster with no behaviour beyond UIMagicCountItem.
 */
namespace Briralix.Polygon2d
{
	public class UIMagicWandItem : UIMagicCountItem
	{
	}
}
