/*
 * Immutable message holding two flags, Show and Really, set once in the constructor.
 */
namespace Briralix.Polygon2d
{
    public class AdsBannerViewSignal
    {
        public readonly bool Show;
        public readonly bool Really;

        public AdsBannerViewSignal(bool show, bool really)
        {
            Show = show;
            Really = really;
        }
    }
}
