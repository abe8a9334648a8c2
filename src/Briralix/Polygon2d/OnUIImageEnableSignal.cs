/*
 * Immutable message that carries one image identifier, which is set in the constructor and can
 * only be read after that.
 */
using Briralix.Polygon2d;
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class OnUIImageEnableSignal
    {
        public readonly string ImageId;

        public OnUIImageEnableSignal(string imageId)
        {
            ImageId = imageId;
        }
    }   
}
