/*
 * On tablets, sets the RectTransform's height delta to _sizeY, then removes this component in the
 * same Awake so that it acts only once.
 */
using UnityEngine;

public class UIResizeForTablet : MonoBehaviour
{
    [SerializeField]
    private float _sizeY;

    [SerializeField]
    private RectTransform _rectTransform;

    private void Awake()
    {
        if (DisplayInfo.IsTablet)
        {
            _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, _sizeY);
        }

        Destroy(this);
    }
}
