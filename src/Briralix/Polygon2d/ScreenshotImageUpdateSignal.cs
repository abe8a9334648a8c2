/*
 * Immutable message that carries the identifier of the image whose screenshot is being updated. It
 * is read-only after construction.
 */
using Briralix.Polygon2d;
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class ScreenshotImageUpdateSignal
    {
        public readonly string ImageId;

        public ScreenshotImageUpdateSignal(string imageId)
        {
            ImageId = imageId;
        }
    }
}
