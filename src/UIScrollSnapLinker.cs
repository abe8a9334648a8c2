/*
 * Links a controller ScrollRect's vertical position to a ScrollSnapBase on this object. It moves
 * the snap's scroll and switches between a closed page, an opened page and a blocking page
 * (_blockManualPageSelect). Controller scroll changes and a sharing zoom-out signal feed
 * UpdateScrollRect, which maps the controller's normalized y to a snap position and lets CheckPage
 * choose a page by thresholds. The snap's own page events update _currentPage and
 * _manualDragEvent, which suspends linking while the user drags the snap. An optional second snap
 * (_antiScrollSnap) can force the blocking page or release it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using UnityEngine.UI.Extensions;

/// <summary>
/// Линкует основной аватар ткст хабовый скролл с меню
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class UIScrollSnapLinker : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    [SerializeField]
    private ScrollRect _controllerScrollRect;

    [SerializeField]
    private bool _isTop;

    [SerializeField]
    private int _closedPage;

    [SerializeField]
    private int _openedPage;

    [SerializeField]
    private int _startingScreen;

    [SerializeField]
    private ScrollSnapBase _antiScrollSnap;

    [SerializeField]
    private float _sensitivity = 1f;

    [SerializeField]
    private float _activateSize = 1f;

    [SerializeField]
    private float _scrollValue = 0.5f;

    [SerializeField]
    private int _blockManualPageSelect = -1;

    [Inject]
    private readonly CoroutineManager _coroutineManager;

    [Inject]
    private readonly SignalBus _signalBus;

    private int _currentPage;

    private ScrollSnapBase _scrollSnap;

    private float _targetPosition;
    private Coroutine _setPositionCoroutine;

    private bool _manualDragEvent;

    private Vector2 _currentPosition;
    private float _currentValue;
    private float _currentValueWithSpeed;

    private bool _unrestricted;

    private void Awake()
    {
        _scrollSnap = GetComponent<ScrollSnapBase>();

        _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(UpdateScrollRect);

        // Without a ScrollSnapBase here, controller scroll changes and snap page events aren't
        // listened to.
        if (_scrollSnap != null)
        {
            _controllerScrollRect.onValueChanged.AddListener(UpdateScrollRect);

            _scrollSnap.OnSelectionPageChangedEvent.AddListener(OnPageSelect);
            _scrollSnap.OnSelectionChangeStartEvent.AddListener(OnSelectionChangeStartEvent);
            _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEndEvent);

            _scrollSnap.StartingScreen = _startingScreen;
        }

        if(_antiScrollSnap != null)
        {
            _antiScrollSnap.OnSelectionPageChangedEvent.AddListener(OnAntiScrollSnapSelectionChangeStartEvent);
        }

        // This overrides the serialized _closedPage: the closed page is 1 after Awake, and
        // tracking starts on it.
        _closedPage = 1;
        _currentPage = _closedPage;
    }

    private void OnDisable()
    {
        _controllerScrollRect.onValueChanged.RemoveListener(UpdateScrollRect);

        if (_scrollSnap != null)
        {
            _scrollSnap.OnSelectionPageChangedEvent.RemoveListener(OnPageSelect);
            _scrollSnap.OnSelectionChangeStartEvent.RemoveListener(OnSelectionChangeStartEvent);
            _scrollSnap.OnSelectionChangeEndEvent.RemoveListener(OnSelectionChangeEndEvent);
        }

        if (_antiScrollSnap != null)
        {
            _antiScrollSnap.OnSelectionChangeEndEvent.RemoveListener(OnAntiScrollSnapSelectionChangeStartEvent);
        }
    }

    protected void OnAntiScrollSnapSelectionChangeStartEvent(int page)
    {
        // When the other snap lands on the blocking page, this snap is forced there too. When the
        // other snap leaves that page while this one is still on it, the position is recomputed
        // from the controller.
        if (page == _blockManualPageSelect)
        {
            ChangePage(_blockManualPageSelect, forceSetPage: true, force: true);
        }
        else
        {
            if (_currentPage == _blockManualPageSelect)
            {
                UpdateScrollRect();
            }
        }
    }

    private void Start()
    {
        // Vector2.up is normalized y 1, so the first link value is 0.5 for the top variant and 1.5
        // for the bottom variant.
        UpdateScrollRect(Vector2.up);
    }

    private void OnSelectionChangeStartEvent()
    {

    }

    /// <summary>
    /// Срабатывает при смене селекшина
    /// </summary>
    /// <param name="page"></param>
    private void OnSelectionChangeEndEvent(int page)
    {
        // The page change has finished, so linking resumes. Landing anywhere but the opened page
        // resyncs to the controller at once.
        _manualDragEvent = false;

        if (page != _openedPage)
        {
            UpdateScrollRect();
        }
    }

    private void ChangePage(int page, bool forceSetPage = false, bool force = false)
    {
        // force skips both equality checks. forceSetPage records the page before the snap moves;
        // otherwise _currentPage waits for OnPageSelect.
        if (page != _currentPage || force)
        {
            if (forceSetPage)
            {
                _currentPage = page;
            }

            if (page != _scrollSnap.CurrentPage || force)
            {
                _scrollSnap.ChangePage(page);
            }
        }
    }

    private void OnPageSelect(int page)
    {
        if (page != _currentPage)
        {
            _manualDragEvent = false;

            _currentPage = page;

            // If the snap's own selection reaches the blocking page, it is sent back to the closed
            // page. Reaching the opened page suspends linking until a selection change ends.
            if (page == _blockManualPageSelect)
            {
                ChangePage(_closedPage, forceSetPage: true, force: false);
            }
            else if (page == _openedPage)
            {
                _manualDragEvent = true;
            }
        }
    }

    private void UpdateScrollRect()
    {
        // Infinity defeats the unchanged-position check below, so this overload always recomputes.
        _currentPosition = Vector2.positiveInfinity;
        UpdateScrollRect(_controllerScrollRect.normalizedPosition);
    }

    private void UpdateScrollRect(Vector2 position)
    {
        // While the controller is Unrestricted, no mapping is done. The first call sends the snap
        // to the blocking page, forcing it only if _currentPage is already that page, and later
        // calls return until the movement type changes.
        if (_controllerScrollRect.movementType == ScrollRect.MovementType.Unrestricted)
        {
            if (!_unrestricted)
            {
                _unrestricted = _currentPage == _blockManualPageSelect;
                ChangePage(_blockManualPageSelect, forceSetPage: true, force: _unrestricted);
            }

            return;
        }
        else
        {
            _unrestricted = false;
        }

        // Maps normalized y to a link value. In the top variant y 0.5 gives 0 and 1.5 gives 1; in
        // the bottom variant -0.5 gives 0 and 0.5 gives 1. _sensitivity scales only the copy
        // compared with _activateSize.
        _currentValue = _isTop ? position.y - 0.5f : 0.5f + position.y;
        _currentValueWithSpeed = _currentValue * _sensitivity;

        // Linking is suspended while the other snap shows the blocking page, though the values
        // above are still updated.
        if (_antiScrollSnap != null && _antiScrollSnap.CurrentPage == _blockManualPageSelect)
        {
            return;
        }

        // A position within 0.001 of the last fully handled one is skipped; _currentPosition is
        // stored only after a full pass.
        if (Mathf.Abs(Vector2.Distance(_currentPosition, position)) < 0.001f)
        {
            return;
        }

        if (_manualDragEvent)
        {
            return;
        }

        // Once the snap is on the opened page, the controller no longer moves it.
        if(_scrollSnap.CurrentPage == _openedPage)
        {
            return;
        }

        if (_isTop)
        {
            // Overscrolled past the top, the snap follows the link value; for example, y 1.3 gives
            // 0.8.
            if (position.y > 1f)
            {
                if (_scrollSnap.CurrentPage != _openedPage)
                {
                    SetPosition(Mathf.Clamp01(_currentValue));
                    CheckPage();
                }
            }
            else if (position.y < 0f)
            {
                CheckPage();
            }
            else
            {
                // Within bounds, the top variant keeps the snap in the lower half (0 to 0.5)
                // unless CheckPage has left it on the opened page.
                CheckPage();

                if (_scrollSnap.CurrentPage != _openedPage)
                {
                    SetPosition(Mathf.Clamp(position.y, 0f, 0.5f));
                }
                else
                {
                    SetPosition(Mathf.Clamp01(position.y));
                }
            }
        }
        else
        {
            if (position.y > 1f)
            {
                CheckPage();
            }
            else if (position.y < 0f)
            {
                if (_scrollSnap.CurrentPage != _openedPage)
                {
                    SetPosition(Mathf.Clamp01(_currentValue));
                    CheckPage();
                }
            }
            else
            {
                CheckPage();

                // Within bounds, the bottom variant follows y above 0.5. Otherwise it keeps the
                // snap in the upper half unless the snap is on the opened page.
                if (position.y > 0.5f)
                {
                    SetPosition(Mathf.Clamp01(position.y));
                }
                else if (_scrollSnap.CurrentPage != _openedPage)
                {
                    SetPosition(Mathf.Clamp(position.y, 0.5f, 1f));
                }
                else
                {
                    SetPosition(Mathf.Clamp01(position.y));
                }
            }
        }

        _currentPosition = position;
    }

    /// <summary>
    /// Chooses a page from the link values, and the first matching rule wins. In the top variant a
    /// scaled value at or above _activateSize opens, 0 or below blocks, and 1 or above opens.
    /// Between those, 0.5 is the line back to the closed page from the blocking page (at or above
    /// 0.5) or from the opened page (below 0.5). For example, _sensitivity 2 with value 0.5 gives
    /// 1, which opens with _activateSize 1.
    /// </summary>
    private void CheckPage(bool force = false)
    {
        if (_isTop)
        {
            if (_currentValueWithSpeed >= _activateSize)
            {
                // forceSetPage is false here, so _currentPage is updated later by OnPageSelect.
                ChangePage(_openedPage, false, force);
            }
            else if (_currentValue <= 0f)
            {
                ChangePage(_blockManualPageSelect, forceSetPage: true, force: force);
            }
            else if (_currentValue >= 1f)
            {
                ChangePage(_openedPage, forceSetPage: true, force: force);
            }
            else if (_scrollSnap.CurrentPage == _blockManualPageSelect)
            {
                if (_currentValue >= 0.5f)
                {
                    ChangePage(_closedPage, forceSetPage: true, force: force);
                }
            }
            else if (_scrollSnap.CurrentPage == _openedPage)
            {
                if (_currentValue < 0.5f)
                {
                    ChangePage(_closedPage, forceSetPage: true, force: force);
                }
            }
        }
        else
        {
            // The bottom variant compares the other way. With _sensitivity and _activateSize both
            // 1, any value up to 1 opens before the later rules are reached.
            if (_currentValueWithSpeed <= _activateSize)
            {
                ChangePage(_openedPage, false, force);
            }
            else if (_currentValue >= 1f)
            {
                ChangePage(_blockManualPageSelect, forceSetPage: true, force: force);
            }
            else if (_scrollSnap.CurrentPage == _blockManualPageSelect)
            {
                if (_currentValue <= 0.5f)
                {
                    ChangePage(_closedPage, forceSetPage: true, force: force);
                }
            }
            else if (_scrollSnap.CurrentPage == _openedPage)
            {
                if (_currentValue > 0.5f)
                {
                    ChangePage(_closedPage, forceSetPage: true, force: force);
                }
            }
        }
    }

    private void SetPosition(float position)
    {
        _targetPosition = Mathf.Clamp01(position);

        if (_scrollSnap._lerp)
        {
            SetScrollSnapPosition(_targetPosition);
        }
        else
        {
            SetScrollSnapPosition(_targetPosition, true);
        }
    }

    private void SetScrollSnapPosition(float position, bool disableLerp = false)
    {
        _scrollSnap._scroll_rect.verticalNormalizedPosition = position;
        // Pointing the lerp target at the container's current local position keeps a running lerp
        // from pulling the container elsewhere.
        _scrollSnap._lerp_target = _scrollSnap._screensContainer.localPosition;
        _scrollSnap._lerp = _scrollSnap._lerp && !disableLerp;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Linking pauses as soon as the user drags the snap directly.
        _manualDragEvent = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // A drag on the opened page keeps linking paused until a selection change ends.
        if(_scrollSnap.CurrentPage != _openedPage)
        {
            _manualDragEvent = false;
        }
    }
}
