/*
 * Fades an overlay graphic in and out through a UIImageColorTween, with reference counts so that
 * several callers can share it. Activate and Deactivate count overlay requests and call SetStatus
 * on the first activation and the last deactivation. ActivateOnlyRaw and DeactivateOnlyRaw keep
 * the graphic enabled, without a fade, while their own count is positive. SetStatus stops any
 * running fade and starts a new one on the injected CoroutineManager, which commits _enabled and
 * the graphic flags when it ends; without a manager the end state is applied at once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Briralix;

[RequireComponent(typeof(MaskableGraphic))]
public class UIBlackoutImage : MonoBehaviour
{
    [SerializeField]
    private MaskableGraphic _rawImage;
    [SerializeField]
    private UIImageColorTween _rawImageTweener;
    [SerializeField]
    private float _time = 1f;
    [Range(0, 1)]
    [SerializeField]
    private float _minValue;
    [Range(0, 1)]
    [SerializeField]
    private float _maxValue = 1f;

    [Inject]
    private readonly CoroutineManager _coroutineManager;

    private int _countActivates;
    private int _countActivatesOnlyRaw;

    private bool _enabled;

    private Coroutine _currentCoroutine;

    private float _currentValue;
    private float _currentTime;

    private void Awake()
    {
        _enabled = false;
    }

    public void Activate()
    {
        // The post-increment calls SetStatus when the count was 0, and also whenever the overlay
        // isn't enabled, even if other activations are already counted.
        if (_countActivates++ == 0 || !_enabled)
        {
            SetStatus(true);
        }
    }

    public void Deactivate()
    {
        // The count only decreases while the overlay is enabled, and the overlay turns off only
        // when the count reaches zero.
        if (_countActivates > 0 && _enabled)
        {
            if (--_countActivates == 0)
            {
                SetStatus(false);
            }
        }
    }

    public void ActivateOnlyRaw()
    {
        ++_countActivatesOnlyRaw;
        _rawImage.enabled = true;
    }

    /// <summary>
    /// Force, or a zero count, clears the raw-only count; the image is only disabled while the overlay is off.
    /// </summary>
    public void DeactivateOnlyRaw(bool force = false)
    {
        if (!force && _countActivatesOnlyRaw > 0)
        {
            // While the overlay is on, the graphic stays enabled even after the last raw-only
            // release.
            if (--_countActivatesOnlyRaw == 0 && !_enabled)
            {
                _rawImage.enabled = false;
            }
        }
        else
        {
            _countActivatesOnlyRaw = 0;
            if (!_enabled)
            {
                _rawImage.enabled = false;
            }
        }
    }

    private void SetStatus(bool activate)
    {
        if (_rawImage == null)
        {
            return;
        }

        if (_currentCoroutine != null && _coroutineManager != null)
        {
            _coroutineManager.StopCoroutine(_currentCoroutine);
        }

        // _enabled becomes true at once on activation but stays true during a fade-out until the
        // coroutine callback clears it.
        _enabled |= activate;

        // Raycast blocking is switched here only when no raw-only request holds the graphic; the
        // callback sets it regardless.
        if (_countActivatesOnlyRaw == 0)
        {
            _rawImage.raycastTarget = activate;
        }            

        if (activate)
        {
            _rawImage.enabled = true;
        }

        if (_coroutineManager != null)
        {
            _currentCoroutine = _coroutineManager.StartCoroutine(SetStatusCoroutine(activate ? _maxValue : _minValue, () =>
            {
                _enabled = activate;

                // After a fade-out the graphic stays visible while raw-only requests remain.
                _rawImage.enabled = activate || _countActivatesOnlyRaw > 0;
                _rawImage.raycastTarget = activate;
            }));
        }
        else // если кроутин менеджер не установлен, то устанавливает сразу
        {
            _enabled = activate;

            _rawImage.enabled = activate;
            _rawImage.raycastTarget = activate;
            _rawImageTweener.OnTween(activate ? _maxValue : _minValue);
        }
    }

    private IEnumerator SetStatusCoroutine(float finishValue, Action callback = null)
    {
        // The fade starts from the opposite value, not the current tween value: a fade to 1 starts
        // at 0, and a fade to 0.3 starts at 0.7.
        _currentValue = Mathf.Clamp01(1f - finishValue);
        _currentTime = 0f;

        // The loop runs for one second of elapsed time, and _time only scales the lerp, which
        // clamps t to 1. With _time 0.5, finishValue is reached after half a second and held.
        while (_currentTime <= 1f)
        {
            _currentTime += Time.deltaTime;
            _rawImageTweener.OnTween(Mathf.Lerp(_currentValue, finishValue, _currentTime / _time));

            yield return null;
        }

        yield return null;
        // The callback commits the final flags one frame after the last tween step, and clearing
        // _currentCoroutine marks that no fade is running.
        callback?.Invoke();
        _currentCoroutine = null;
    }
}
