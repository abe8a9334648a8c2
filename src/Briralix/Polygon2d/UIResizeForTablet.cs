/*
 * On tablets, sets the rect's height to _sizeY and keeps its width, then removes this component on
 * any device.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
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
                _rectTransform.sizeDelta = new Vector2
                (
                    _rectTransform.sizeDelta.x,
                    _sizeY
                );
            }
            // Removes only this component, not its GameObject.
            Destroy(this);
        }
    }
}
