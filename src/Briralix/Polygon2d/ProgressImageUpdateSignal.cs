/*
 * Immutable message reporting a progress update for an image. It pairs the image identifier with a
 * flag whose value is fixed in the constructor.
 */
using Briralix.Polygon2d;
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class ProgressImageUpdateSignal
    {
        public readonly string ImageId;
        public readonly bool NewProgress;

        public ProgressImageUpdateSignal(string imageId, bool newProgress)
        {
            ImageId = imageId;
            NewProgress = newProgress;
        }
    }
}
