/*
 * Declares an empty class with no members, so an instance carries nothing beyond its type.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class ColoringReplayFinishSignal
    {
    }
}
