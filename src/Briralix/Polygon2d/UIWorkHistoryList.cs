/*
 * Image list type with no members of its own; all behaviour comes from UIImageList.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class UIWorkHistoryList : UIImageList
    {

    }
}
