/*
 * On Start, and only on tablets, multiplies the RawImage uvRect width and height by _scaleFactor
 * while keeping x and y. With the default 1.5, a 1×1 rect becomes 1.5×1.5, so the same area
 * samples more of the texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    [RequireComponent(typeof(RawImage))]
    public class FixRawImagePatternForTable : MonoBehaviour
    {
        [SerializeField] 
        private RawImage _rawImage;

        [SerializeField]
        private float _scaleFactor = 1.5f;

        private void Start()
        {
            if (DisplayInfo.IsTablet)
            {
                _rawImage.uvRect = new Rect(_rawImage.uvRect.x, _rawImage.uvRect.y, _rawImage.uvRect.width * _scaleFactor,
                    _rawImage.uvRect.height * _scaleFactor);
            }
        }
    }       
}
