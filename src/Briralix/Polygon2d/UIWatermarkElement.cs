/*
 * Stamps a watermark image into the bottom-right corner of a texture's pixels, and can undo this
 * by restoring a saved copy of the original pixels. The watermark pixels are read from a mip level
 * chosen by the watermark's height relative to the target, and are cached until that level
 * changes. The class also shows, hides and positions an on-screen watermark element and raises
 * onClick from its delete button.
 */
namespace Briralix.Polygon2d
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class UIWatermarkElement : MonoBehaviour
    {
        [SerializeField] private RectTransform _watermarkElement;
        [SerializeField] private Button _deleteWatermark;
        [Inject] private readonly GameConfig _gameConfig;
        private int _watermarkWidth;
        private int _watermarkHeight;
        /// <summary>
        /// Cached watermark pixels at mip level _watermarkFactor, stored together with that level's
        /// width and height.
        /// </summary>
        private Color32[] _watermarkPixels;
        private float _watermarkFactor;
        /// <summary>
        /// Untouched copy of the last target's pixels, used by DeleteWatermark to undo the stamp.
        /// </summary>
        private Color32[] _targetPixels;

        public event Action onClick;

        private void Awake()
        {
            _deleteWatermark.onClick.AddListener(OnClick);
        }

        public void SetPosition(Vector2 position)
        {
            if (_watermarkElement != null)
            {
                _watermarkElement.anchoredPosition = position;
            }
        }
      
        public void Show()
        {
            if (_gameConfig.Watermark != null && _watermarkElement != null)
            {
                _watermarkElement.gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            if (_watermarkElement != null)
            {
                _watermarkElement.gameObject.SetActive(false);
            }
        }

        public void Clear()
        {
            _targetPixels = null;
        }

        public bool AddWatermark(Texture2D target, Texture2D watermark)
        {
            try
            {
                // The mip level is twice the height ratio, rounded. A 512x512 watermark on a
                // 512-pixel-high target gives level 2, so 512 >> 2 = 128 pixels per side.
                int size = Mathf.RoundToInt((watermark.height / (float)target.height) * 2f);
                if (_watermarkPixels == null || Mathf.Abs(size - _watermarkFactor) > 0.0001f)
                {
                    _watermarkFactor = size;
                    _watermarkPixels = watermark.GetPixels32(size);
                    _watermarkWidth = watermark.width;
                    _watermarkHeight = watermark.height;
                    if(size> 0)
                    {
                        // Each mip level halves the size, down to one pixel.
                        _watermarkWidth = Mathf.Max(1, _watermarkWidth >> size);
                        _watermarkHeight = Mathf.Max(1, _watermarkHeight >> size);
                    }
                }
                _targetPixels = target.GetPixels32();

                var targetPixels = target.GetPixels32();
                // Unity stores pixel rows bottom-up, so counting down from the watermark's top row
                // and the target's right column fills the bottom-right corner. Indexes outside
                // either array are skipped.
                for (int watermarkY = _watermarkHeight - 1, targetY = _watermarkHeight - 1; watermarkY >= 0; watermarkY--, targetY--)
                {
                    for (int watermarkX = _watermarkWidth - 1, targetX = target.width - 1; watermarkX >= 0; watermarkX--, targetX--)
                    {
                        var targetPoint = targetY * target.width + targetX;
                        var watermarkPoint = watermarkY * _watermarkWidth + watermarkX;

                        if((targetPoint < targetPixels.Length && targetPoint >= 0) &&
                            (watermarkPoint < _watermarkPixels.Length && watermarkPoint >= 0))
                        {
                            var targetColor = (Color)targetPixels[targetPoint];
                            var newColor = (Color)_watermarkPixels[watermarkPoint];
                            // Blends toward the watermark color by its alpha, so fully transparent
                            // watermark pixels leave the target unchanged.
                            var resultColor = Color.Lerp(targetColor, newColor, newColor.a);
                            targetPixels[targetY * target.width + targetX] = resultColor;
                        }
                    }
                }

                // The new pixels reach the GPU only after the caller calls Apply on the texture.
                target.SetPixels32(targetPixels);
                return true;
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as false instead of thrown.
                DebugManager.LogException(e);
                return false;
            }
        }

        public bool DeleteWatermark(Texture2D texture)
        {
            if (_targetPixels != null && _targetPixels.Length > 0)
            {
                texture.SetPixels32(_targetPixels);
                return true;
            }
            return false;
        }

        private void OnClick()
        {
            AdvancedMethods.SafeInvoke(onClick);
        }
    }
}
