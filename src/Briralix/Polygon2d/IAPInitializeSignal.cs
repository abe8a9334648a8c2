/*
 * Immutable message carrying one flag, IsComplete, fixed when it is constructed.
 */
namespace Briralix.Polygon2d
{
    public class IAPInitializeSignal
    {
        public readonly bool IsComplete;

        public IAPInitializeSignal(bool isComplete)
        {
            IsComplete = isComplete;
        }
    }
}
