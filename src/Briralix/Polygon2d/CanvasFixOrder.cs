/*
 * On Start, raises the sibling Canvas's sortingOrder by one and then lowers it back, leaving the
 * value unchanged.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class CanvasFixOrder : MonoBehaviour
    {
        private void Start()
        {
            GetComponent<Canvas>().sortingOrder++;
            GetComponent<Canvas>().sortingOrder--;
        }
    }
}
