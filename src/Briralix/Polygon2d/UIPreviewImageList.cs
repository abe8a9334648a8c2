/*
 * Adds nothing to UIImageList; UIDailyList derives from it.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class UIPreviewImageList : UIImageList
    {
    }
}
