/*
 * Base for tweeners that drive a RectTransform, requiring one on the object.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public abstract class UIRectTransformTween<T> : UITweener<RectTransform, T>
{

}
