/*
 * Immutable message about an image item being selected. It carries the item, a delegate that
 * supplies a texture, and a finished flag.
 */
using Briralix.Polygon2d;
using System;
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class OnUIImageItemSelectSignal
    {
        public readonly UIImageItem ImageItem;
        /// <summary>
        /// This is a delegate, not a texture. The texture is produced only when a receiver invokes
        /// it, and on each call, rather than when the signal is built.
        /// </summary>
        public readonly Func<Texture> Texture;
        public readonly bool Finished;
        public OnUIImageItemSelectSignal(UIImageItem imageItem, Func<Texture> texture, bool finished)
        {
            ImageItem = imageItem;
            Texture = texture;
            Finished = finished;
        }
    }    
}
