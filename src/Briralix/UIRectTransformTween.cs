/*
 * Base for tweens that drive a RectTransform; RequireComponent ensures one exists.
 */
using UnityEngine;

namespace Briralix
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class UIRectTransformTween<T> : UITweener<RectTransform, T>
    {

    }
}
