/*
 * Immutable message that names which main menu tab to open, using a GameEnums.MainMenuTabs value
 * fixed at construction.
 */
using Briralix.Polygon2d;

namespace Briralix.Polygon2d
{
    public class OpenMainTabPageSignal
    {
        public readonly GameEnums.MainMenuTabs TabId;

        public OpenMainTabPageSignal(GameEnums.MainMenuTabs tabId)
        {
            TabId = tabId;
        }
    }
}
