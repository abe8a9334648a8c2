/*
 * Blends a watermark texture into the bottom-right corner of a target texture's pixels, keeping
 * the target's prior pixels so DeleteWatermark can restore them. It also shows, hides or positions
 * an on-screen watermark element whose delete button raises onClick. The watermark's pixels are
 * read once and reused for later targets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIWatermarkElement : MonoBehaviour
{
    [SerializeField]
    private RectTransform _watermarkElement;

    [SerializeField]
    private Button _deleteWatermark;

    [Inject]
    readonly GameConfig _gameConfig;

    public event Action onClick;

    private int _watermarkWidth;
    private int _watermarkHeight;

    /// <summary>
    /// Watermark pixels cached by the first AddWatermark call; later calls reuse them even with
    /// another target size.
    /// </summary>
    private Color32[] _watermarkPixels;

    /// <summary>
    /// Target pixels captured before the latest blend; Clear drops them, so DeleteWatermark then
    /// returns false.
    /// </summary>
    private Color32[] _targetPixels;

    void Awake()
    {
        _deleteWatermark.onClick.AddListener(OnClick);
    }

    public void SetPosition(Vector2 position)
    {
        _watermarkElement.anchoredPosition = position;
    }

    public void Show()
    {
        if (_gameConfig.Watermark != null)
        {
            _watermarkElement.gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        _watermarkElement.gameObject.SetActive(false);
    }

    public void Clear()
    {
        _targetPixels = null;
    }

    public bool AddWatermark(Texture2D target, Texture2D watermark)
    {
        bool ret = false;
        try
        {
            if(_watermarkPixels == null)
            {
                // The size ratio picks a mip level: a 512-wide watermark on a 256-wide target
                // gives 2, read at 128 pixels wide.
                int scale = Mathf.RoundToInt((float)watermark.width / (float)target.width);
                _watermarkPixels = watermark.GetPixels32(scale);
                _watermarkWidth = watermark.width;
                _watermarkHeight = watermark.height;
                if (scale > 0)
                {
                    _watermarkWidth = Mathf.Max(1, _watermarkWidth >> scale);
                    _watermarkHeight = Mathf.Max(1, _watermarkHeight >> scale);
                }
            }
            _targetPixels = target.GetPixels32();

            Color32[] pixels = target.GetPixels32();

            // Walks rows upward from row 0 and columns inward from the right edge, so the
            // watermark lands in the target's bottom-right corner.
            for (int y = _watermarkHeight - 1, j = y; y >= 0; y--, j--)
            {
                for (int x = _watermarkWidth - 1, i = target.width - 1; x >= 0; x--, i--)
                {
                    int currentPos = j * target.width;
                    int finalPos = currentPos + i;
                    int wPos = y * _watermarkWidth + x;
                    // Pixels outside either array are skipped, which covers a watermark larger
                    // than the target.
                    if (finalPos >= pixels.Length || finalPos < 0 || wPos >= _watermarkPixels.Length || wPos < 0)
                    {
                        continue;
                    }
                    var currentColor = (Color)pixels[finalPos];
                    var watermarkColor = (Color)_watermarkPixels[wPos];
                    // Blends by watermark alpha: 0 keeps the target pixel and 1 replaces it.
                    var finalColor = Color.Lerp(currentColor, watermarkColor, watermarkColor.a / 1.0f);
                    pixels[currentPos + i] = finalColor;
                }
            }
            target.SetPixels32(pixels);
            // Any exception is logged and leaves the result false.
            ret = true;
        }
        catch (Exception ex)
        {
            DebugManager.LogException(ex);
        }
        return ret;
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

    void OnClick()
    {
        AdvancedMethods.SafeInvoke(onClick);
    }
}
