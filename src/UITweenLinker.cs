/*
 * Drives an IUITweener's progress from 0 to 1 by how far a ScrollRect has moved from its starting
 * point. After Initialize is given a RectTransform, progress instead follows how far that rect has
 * moved in world space relative to its height. Start and Initialize both record the starting
 * point, but only Initialize adds the scroll listener, so nothing is driven until it is called.
 * With _checkSharingWindow set, the sharing-menu signal plays the tween forward and suspends
 * scroll linking until the zoom-out signal stops it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Когда нам нужно "залинковать" одну анимацию с прокруткой.
/// </summary>
public class UITweenLinker : MonoBehaviour
{
    [SerializeField]
    private ScrollRect _scrollRect;
    [SerializeField]
    private IUITweener _tweener;
    [SerializeField]
    private float _koef = 1f;
    [SerializeField]
    private bool _checkSharingWindow;
    [SerializeField]
    private bool _bottomToTop = true;

    [Inject]
    private readonly SignalBus _signalBus;

    private RectTransform _mainRect;

    private Vector2 _startPosition;
    private Vector2 _maxPosition;

    private float _curDistance;

    private bool _sharingOpened;

    private void Awake()
    {
        _signalBus.Subscribe<ShowSharingMenuWithImageSignal>(OnShowSharingMenu);
        _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
    }

    private IEnumerator Start()
    {
        // The start is captured one frame in, which overwrites any start recorded by an Initialize
        // call made before then.
        yield return null;

        if (_mainRect != null)
        {
            _startPosition = _mainRect.position;
        }
        else if (_scrollRect != null)
        {
            _startPosition = _scrollRect.normalizedPosition;
            // _maxPosition is the normalized room left up to 1; for example, a start y of 0.2
            // gives 0.8.
            _maxPosition = Vector2.one - _startPosition;
        }
    }

    public void Initialize(RectTransform rect = null)
    {
        _mainRect = rect;

        if (_mainRect != null)
        {
            _startPosition = _mainRect.position;
        }
        else
        {
            _startPosition = _scrollRect.normalizedPosition;
            _maxPosition = Vector2.one - _startPosition;
        }

        _scrollRect.onValueChanged.AddListener(OnScrollRectValueChange);
    }

    private void OnShowSharingMenu(ShowSharingMenuWithImageSignal signal)
    {
        if (_checkSharingWindow)
        {
            _sharingOpened = true;
            _tweener.Play(true);
        }
    }

    private void OnSharingZoomout()
    {
        if (_checkSharingWindow)
        {
            _tweener.Stop();
            _sharingOpened = false;
        }
    }

    private void OnScrollRectValueChange(Vector2 position)
    {
        if (_checkSharingWindow && _sharingOpened)
        {
            return;
        }

        if (_mainRect)
        {
            // Progress counts only on the chosen side of the start height; the other side gives 0.
            if (_bottomToTop && _mainRect.position.y >= _startPosition.y||
            !_bottomToTop && _mainRect.position.y <= _startPosition.y)
            {
                // For example, moving 50 units with _koef 2 and a rect height of 200 gives 0.5.
                _curDistance = Mathf.Clamp01(Vector2.Distance(_mainRect.position, _startPosition) * _koef / _mainRect.rect.height);
            }
            else
            {
                _curDistance = 0f;
            }
        }
        else if (_scrollRect.vertical)
        {
            if (!_bottomToTop)
            {
                // Progress is the rise over the room above the start: start 0.2, position 0.6 and
                // room 0.8 give 0.5. The other branch uses the drop over the start: start 0.8 and
                // position 0.4 give 0.5.
                _curDistance = Mathf.Clamp01((_scrollRect.verticalNormalizedPosition - _startPosition.y) / _maxPosition.y);
            }
            else
            {
                _curDistance = Mathf.Clamp01((_startPosition.y - _scrollRect.verticalNormalizedPosition) / _startPosition.y);
            }
        }
        else if (_scrollRect.horizontal)
        {
            // The horizontal branch ignores _bottomToTop and always measures movement toward 1.
            _curDistance = Mathf.Clamp01((_scrollRect.horizontalNormalizedPosition - _startPosition.x) / _maxPosition.x);
        }

        // The values come from Clamp01, so this guard only rejects NaN, which 0/0 produces when
        // the start leaves no room.
        if (_curDistance >= 0f && _curDistance <= 1f)
        {
            _tweener.OnTween(_curDistance);
        }
    }
}
