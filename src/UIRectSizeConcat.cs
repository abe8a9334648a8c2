/*
 * Sets _rect's height to the summed heights of the active rects in _rects times _factor, keeping
 * its width delta. _type picks when this runs, once: in Awake, in Start, at the end of the first
 * frame, or one frame later. NONE never applies it.
 */
using System.Collections;
using UnityEngine;
using System.Linq;

/// <summary>
/// Определение суммы удлин канвасов.
/// </summary>
public class UIRectSizeConcat : MonoBehaviour
{
    /// <summary>
    /// При чем моменте пересчитывается размер_
    /// </summary>
    public enum Type
    {
        NONE,
        AWAKE,
        START,
        END_FRAME,
        SECOND_FRAME
    }

    [SerializeField]
    private Type _type;
    [SerializeField]
    private RectTransform _rect;

    [SerializeField]
    private RectTransform[] _rects;

    [SerializeField]
    private float _factor = 1f;

    private void Awake()
    {
        if(_type == Type.AWAKE)
        {
            Apply();
        }
    }
    private IEnumerator Start()
    {
        switch (_type)
        {
            case Type.START:
                Apply();
                break;
            case Type.END_FRAME:
                yield return new WaitForEndOfFrame();
                Apply();
                break;
            case Type.SECOND_FRAME:
                yield return null;
                Apply();
                break;
        }
    }

    private void Apply()
    {
        if (_rect != null && _rects.Length > 0)
        {
            // The check uses activeSelf, so a rect under an inactive parent still counts. For
            // example, active heights 100 and 50 with factor 2 give 300.
            _rect.sizeDelta = new Vector2(_rect.sizeDelta.x, _rects.Where(r => r.gameObject.activeSelf).Sum(k => k.rect.height) * _factor);
        }
    }
}
