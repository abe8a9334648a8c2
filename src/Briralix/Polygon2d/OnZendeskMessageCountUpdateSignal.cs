/*
 * Immutable message carrying a single integer count, CountMessages, fixed at construction.
 */
namespace Briralix.Polygon2d
{
    public class OnZendeskMessageCountUpdateSignal
    {
        public readonly int CountMessages;

        public OnZendeskMessageCountUpdateSignal(int countMessages)
        {
            CountMessages = countMessages;
        }
    }
}
