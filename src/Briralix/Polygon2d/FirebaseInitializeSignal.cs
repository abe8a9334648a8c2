/*
 * Immutable message carrying one flag, IsComplete, copied from the constructor's result argument.
 */
namespace Briralix.Polygon2d
{
    public class FirebaseInitializeSignal
    {
        public readonly bool IsComplete;

        public FirebaseInitializeSignal(bool result)
        {
            IsComplete = result;
        }
    }
}
