/*
 * Wraps one LayerSymbolItem, set once by the constructor and exposed as a read-only field.
 */
using Briralix.Polygon2d;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class FindLayerImageBySymbolSignal
    {
        public readonly LayerSymbolItem SymbolItem;

        public FindLayerImageBySymbolSignal(LayerSymbolItem symbolItem)
        {
            SymbolItem = symbolItem;
        }
    }
}
