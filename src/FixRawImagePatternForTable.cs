/*
 * On tablets, scales the RawImage's UV rect width and height by the factor once at start, so its
 * texture tiles more densely in the same area.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class FixRawImagePatternForTable : MonoBehaviour
{
    [SerializeField]
    private RawImage _rawImage;
    [SerializeField]
    private float _scaleFactor = 1.5f;

    void Start()
    {
        if (DisplayInfo.IsTablet)
        {
            _rawImage.uvRect = new Rect(_rawImage.uvRect.x, _rawImage.uvRect.y, _rawImage.uvRect.width * _scaleFactor, _rawImage.uvRect.height * _scaleFactor);
        }
    }
}
