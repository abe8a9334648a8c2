/*
 * A payload-free signal type; only its type matters to subscribers.
 */
namespace Briralix.Polygon2d
{
    public class OnRewardFinishedSignal
    {
        public OnRewardFinishedSignal()
        {
        }
    }
}
