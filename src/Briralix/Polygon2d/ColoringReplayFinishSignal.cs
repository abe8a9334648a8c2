using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Briralix.ColoringBook;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Signal with no payload, raised when a coloring replay finishes.
    /// </summary>
    public class ColoringReplayFinishSignal
    {
    }
}
