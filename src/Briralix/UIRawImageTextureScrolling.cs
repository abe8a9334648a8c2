/*
 * Scrolls a RawImage's texture by moving its uvRect origin by _speed UV units per second, keeping
 * width and height; (0.5, 0) shifts half a texture width each second.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix {
    [RequireComponent(typeof(RawImage))]
    public class UIRawImageTextureScrolling : MonoBehaviour {
        [SerializeField] private RawImage _image;
        [SerializeField] private Vector2 _speed;
        private Vector2 _texoffset = Vector2.zero;

        private void Update() {
            _texoffset += _speed * Time.deltaTime;
            _image.uvRect = new Rect(_texoffset.x, _texoffset.y, _image.uvRect.width, _image.uvRect.height);
        }
    }
}
