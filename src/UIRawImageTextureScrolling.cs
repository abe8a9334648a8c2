/*
 * Scrolls a RawImage's texture each frame by moving its UV offset at the set speed, keeping the
 * rect size.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class UIRawImageTextureScrolling: MonoBehaviour
{
    [SerializeField]
    private RawImage _image;

    [SerializeField]
    private Vector2 _speed;

    /// <summary>
    /// Accumulated offset; the rect's initial x and y are overwritten by it on the first Update.
    /// </summary>
    private Vector2 _texoffset = Vector2.zero;

    private void Update()
    {
        _texoffset += _speed * Time.deltaTime;
        _image.uvRect = new Rect(_texoffset.x, _texoffset.y, _image.uvRect.width, _image.uvRect.height);
    }
}
