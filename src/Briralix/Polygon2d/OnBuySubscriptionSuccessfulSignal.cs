/*
 * Class with no members; nothing but its type tells it apart.
 */
namespace Briralix.Polygon2d
{
    public class OnBuySubscriptionSuccessfulSignal { }
}
