/*
 * Turns a vertical ScrollRect into a pager: each collected child of content becomes a page stacked
 * top to bottom, and a drag ends with a snap to a page edge instead of free inertia. After a
 * forced layout, each page holds normalized scroll positions (1 at the top) for its top and bottom
 * edges and for its activation thresholds. When a drag ends, GetFinishPosition predicts where
 * inertia would stop, CheckPage compares that with the drag start, and NextPoint or BackPoint
 * either move to a neighbouring page or settle on the current one. Snaps run in a SmoothDamp
 * coroutine that any new drag interrupts, and page changes are reported through onPageChange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;

public class VerticalScrollRectPaginator : ScrollRect, IScrollSnap {
    /// <summary>
    /// Per-page data; the four positions are verticalNormalizedPosition values in 0..1, where 1
    /// shows the top of content, and only a forced UpdateLayout fills them.
    /// </summary>
    [Serializable]
    private class Child {
        internal RectTransform rectTransform;
        internal float activateTopPosition;
        internal float activateBottomPosition;
        internal float bottomPosition;
        internal float topPosition;
        /// <summary>
        /// Set for pages listed in m_SpecialPages; entering a special page needs its activation
        /// threshold, and special targets snap through ScrollToPage.
        /// </summary>
        internal bool special;

        internal Child (RectTransform rectTransform) {
            this.rectTransform = rectTransform;
        }
    }

    [SerializeField] private RectTransform m_StartPage;
    [SerializeField] private RectTransform[] m_SpecialPages;
    [SerializeField] private CanvasGroup m_BackgroundImage;
    [Space]
    [SerializeField] private bool m_IgnoreInactiveChilds = true;
    /// <summary>
    /// Fractions of a page's height added to its top distance when computing activateTopPosition
    /// and activateBottomPosition.
    /// </summary>
    [SerializeField] private float m_activateTopFactor = 0.5f;
    [SerializeField] private float m_activateBottomFactor = 0.5f;
    /// <summary>
    /// When set, ScrollToPage snaps a page taller than the viewport to its nearer edge even if the
    /// predicted stop lies inside the page.
    /// </summary>
    [SerializeField] private bool m_forceLerp;

    public delegate void PageSnapChange (int page, int previousPage);
    public event PageSnapChange onPageChange;

    private readonly List<Child> _pages = new List<Child>();

    private bool _onDrag;
    private bool _onCorrect;
    /// <summary>
    /// -1 until a page is first opened; NextPoint, BackPoint and the non-forced SetPage index
    /// _pages with it.
    /// </summary>
    private int _currentPage = -1;
    private int _previousPage;
    private int _pagesCount;

    private Vector2 _startDragPosition;

    /// <summary>
    /// Holds the snap animation; _currentCoroutine holds the inertia prediction started by
    /// OnEndDrag.
    /// </summary>
    private Coroutine _scrollToPositionCoroutine;
    private Coroutine _currentCoroutine;

    #region MONOBEHAVIOUR

    protected override void Start () {
        base.Start ();

        if (gameObject.activeInHierarchy) {
            StartCoroutine (InitCoroutine ());
        }
    }

    /// <summary>
    /// Pages are measured only after the end of the current frame plus one more frame. A final
    /// non-forced pass, one frame after the start page opens, refreshes widths and content height
    /// without moving pages or changing snap values. The background group stays fully opaque until
    /// the start page is open.
    /// </summary>
    protected virtual IEnumerator InitCoroutine () {
        if (m_BackgroundImage != null) {
            m_BackgroundImage.alpha = 1;
        }

        yield return new WaitForEndOfFrame ();
        Init ();

        yield return null;
        UpdateLayout (true);

        OpenStartPage ();

        if (m_BackgroundImage != null) {
            m_BackgroundImage.alpha = 0;
        }

        yield return null;
        UpdateLayout (false);
    }

    protected virtual void Init () {
        _pages.Clear ();

        // Enumerating a Transform yields its direct children in sibling order, and that order
        // becomes the page order; Clear first lets ReInit rebuild the list.
        foreach (RectTransform child in content) {
            if (!m_IgnoreInactiveChilds || child.gameObject.activeSelf) {
                _pages.Add (new Child (child));
            }
        }
    }

    public virtual void ReInit () {
        Init ();

        if (gameObject.activeInHierarchy) {
            StartCoroutine (InitCoroutine ());
        }
    }

    /// <summary>
    /// Each pass sets every page to the viewport width and sums page heights into content's size.
    /// Only a forced pass also re-anchors pages to the top-left, stacks them downward, resets the
    /// scroll and computes snap values. Example with a 1000 px viewport and pages of 1000, 1500 and
    /// 1000 px: content is 3500 px and the scrollable range is 2500 px. The middle page's top lies
    /// 1000 px down, giving 1 - 1000/2500 = 0.6; its bottom edge at 2500 px, minus the viewport
    /// height, gives 1 - 1500/2500 = 0.4.
    /// </summary>
    protected virtual void UpdateLayout (bool force) {
        _pagesCount = _pages.Count;

        if (_pages.Count > 0) {
            float width = viewport.rect.width;
            Vector2 position = Vector2.zero;
            float height = 0;

            foreach (Child page in _pages) {
                if (force) {
                    page.rectTransform.anchorMin = Vector2.up;
                    page.rectTransform.anchorMax = Vector2.up;
                    page.rectTransform.pivot = Vector2.up;
                    page.rectTransform.anchoredPosition = position;

                    if (m_SpecialPages.Contains (page.rectTransform)) {
                        page.special = true;
                    }
                }

                page.rectTransform.sizeDelta = new Vector2 (width, page.rectTransform.sizeDelta.y);
                position -= new Vector2 (0, page.rectTransform.rect.height);

                height += page.rectTransform.rect.height;
            }

            if (force) {
                content.anchorMin = Vector2.up;
                content.anchorMax = Vector2.up;
            }

            content.sizeDelta = new Vector2 (width, height);

            if (force) {
                content.anchoredPosition = Vector2.zero;

                float h = viewport.rect.height;
                // From here height is the scrollable range; it stays the full content height when
                // content fits the viewport or there is only one page.
                if (height >= h && _pagesCount > 1) {
                    height -= h;
                }
                foreach (Child page in _pages) {
                    float activateTopPostion = page.rectTransform.rect.height * m_activateTopFactor - page.rectTransform.anchoredPosition.y;
                    if (activateTopPostion >= h && _pagesCount > 1) {
                        activateTopPostion -= h;
                    }
                    float activateBottomPostion = page.rectTransform.rect.height * m_activateBottomFactor - page.rectTransform.anchoredPosition.y;
                    if (activateBottomPostion >= h && _pagesCount > 1) {
                        activateBottomPostion -= h;
                    }
                    float topPosition = -page.rectTransform.anchoredPosition.y;
                    if (topPosition >= h && _pagesCount > 1) {
                    }
                    float bottomPosition = page.rectTransform.rect.height - page.rectTransform.anchoredPosition.y;
                    if (bottomPosition >= h && _pagesCount > 1) {
                        bottomPosition -= h;
                    }
                    page.activateTopPosition = Mathf.Clamp01 (1 - activateTopPostion / height);
                    page.activateBottomPosition = Mathf.Clamp01 (1 - activateBottomPostion / height);
                    page.topPosition = Mathf.Clamp01 (1 - topPosition / height);
                    page.bottomPosition = Mathf.Clamp01 (1 - bottomPosition / height);
                }
            }
        }
    }

    #endregion
    #region Check

    private bool CheckPage (float position) {
        // Converts content's anchored y, the pixels scrolled down from the top, into a normalized
        // position over the scrollable range: with a 2500 px range, a predicted y of 1800 gives 1
        // - 0.72 = 0.28. A value lower than at drag start means the list moved down.
        position /= content.rect.height - (content.rect.height >= viewport.rect.height ? viewport.rect.height : 0);
        position = Mathf.Clamp01 (1 - position);

        if (position < _startDragPosition.y) {
            return NextPoint (position);
        }

        if (position > _startDragPosition.y) {
            return BackPoint (position);
        }

        return false;
    }

    #endregion
    #region DRAG

    public override void OnBeginDrag (PointerEventData eventData) {
        base.OnBeginDrag (eventData);
        _onDrag = true;
        // inertia is switched back on because the snap coroutine turns it off; setting _onDrag
        // also ends any running snap loop.
        _onCorrect = true;
        inertia = true;
        _startDragPosition = normalizedPosition;
    }

    public override void OnEndDrag (PointerEventData eventData) {
        base.OnEndDrag (eventData);
        _onDrag = false;

        float velocity = this.velocity.y;

        if (_currentCoroutine != null) {
            StopCoroutine (_currentCoroutine);
        }

        if (gameObject.activeInHierarchy) {
            // The prediction starts from content's current y, the release velocity and this
            // frame's unscaled delta time. The callback runs once, and _onCorrect stays true only
            // if CheckPage made no snap.
            _currentCoroutine = StartCoroutine (GetFinishPosition (content.anchoredPosition.y, velocity, decelerationRate, Time.unscaledDeltaTime, (position) => {
                if (_onCorrect) {
                    _onCorrect = !CheckPage (position);
                }
            }));
        }
    }

    #endregion
    #region Next and Back

    /// <summary>
    /// The public entry points use the current scroll position as the predicted stop. Exceptions,
    /// such as indexing _pages while _currentPage is still -1, are logged rather than thrown.
    /// </summary>
    public void NextPoint () {
        try {
            NextPoint (verticalNormalizedPosition);
        }
        catch (Exception exc) {
            DebugManager.LogException (exc);
        }
    }

    public void BackPoint () {
        try {
            BackPoint (verticalNormalizedPosition);
        }
        catch (Exception exc) {
            DebugManager.LogException (exc);
        }
    }

    private bool NextPoint (float finishPosition) {
        // Moves on only if the predicted stop is at or below the current page's bottom snap value
        // and a next page exists; otherwise the current page is snapped again.
        if (finishPosition <= _pages[_currentPage].bottomPosition && _currentPage < _pagesCount - 1) {
            // Entering a special page from a normal one requires the stop to pass the special
            // page's activateTopPosition. Even then, a drag that started nearer the current page's
            // top than its bottom only snaps to that page's bottom.
            if (!_pages[_currentPage].special && _pages[_currentPage + 1].special) {
                if (finishPosition <= _pages[_currentPage + 1].activateTopPosition) {
                    if (Mathf.Abs (_startDragPosition.y - _pages[_currentPage].topPosition) < Mathf.Abs (_startDragPosition.y - _pages[_currentPage].bottomPosition)) {
                        ResetPage (_pages[_currentPage].bottomPosition);
                    }
                    else {
                        SetPage (_currentPage + 1, finishPosition);
                    }
                }
                else {
                    ResetPage (finishPosition);
                }
            }
            else {
                SetPage (_currentPage + 1, finishPosition);
            }

            return true;
        }

        return ResetPage (finishPosition);
    }

    private bool BackPoint (float finishPosition) {
        // Mirror of NextPoint for upward movement: the stop must reach the current page's top snap
        // value, and entering a special page above needs its activateBottomPosition.
        if (finishPosition >= _pages[_currentPage].topPosition && _currentPage > 0) {
            if (!_pages[_currentPage].special && _pages[_currentPage - 1].special) {
                if (finishPosition >= _pages[_currentPage - 1].activateBottomPosition) {
                    if (Mathf.Abs (_startDragPosition.y - _pages[_currentPage].bottomPosition) < Mathf.Abs (_startDragPosition.y - _pages[_currentPage].topPosition)) {
                        ResetPage (_pages[_currentPage].topPosition);
                    }
                    else {
                        SetPage (_currentPage - 1, finishPosition);
                    }
                }
                else {
                    ResetPage (finishPosition);
                }
            }
            else {
                SetPage (_currentPage - 1, finishPosition);
            }

            return true;
        }

        return ResetPage (finishPosition);
    }

    private bool ResetPage (float finishPosition) {
        return ScrollToPage (_currentPage, finishPosition);
    }
    #endregion
    #region Set centerPoint

    /// <summary>
    /// Returns true when it started a snap. A page no taller than the viewport snaps only if it is
    /// the first page (to its top) or the last (to its bottom); a short middle page returns false.
    /// A taller page is left free while the stop lies strictly between its bottom and top values,
    /// unless m_forceLerp is set. Otherwise it snaps to the nearer edge: top 0.6, bottom 0.4 and a
    /// stop at 0.35 snap to 0.4.
    /// </summary>
    private bool ScrollToPage (int page, float finishPosition) {
        Child child = _pages[page];

        if (child.rectTransform.rect.height <= viewport.rect.height) {
            if (page == 0) {
                ScrollToPosition (child.topPosition);

                return true;
            }

            if (page == _pagesCount - 1) {
                ScrollToPosition (child.bottomPosition);

                return true;
            }
        }
        else if (m_forceLerp || finishPosition <= child.bottomPosition || finishPosition >= child.topPosition) {
            if (Mathf.Abs (finishPosition - child.bottomPosition) < Mathf.Abs (finishPosition - child.topPosition)) {
                ScrollToPosition (child.bottomPosition);
            }
            else {
                ScrollToPosition (child.topPosition);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Without force, special targets and a single page go through ScrollToPage with their top, or
    /// their bottom when last. A normal target reached from a special page opens at its top when
    /// leaving page 0 and at its bottom otherwise. From a normal page, the stop is clamped into the
    /// target's range and left alone when already inside. With force, the prediction is cancelled
    /// and the position is set directly, and an out-of-range index falls back to page 0.
    /// </summary>
    private void SetPage (int page, float finishPosition, bool force = false) {
        if (!force) {
            if (_pages[page].special || _pagesCount == 1) {
                if (page < _pagesCount - 1 || _pagesCount == 1) {
                    ScrollToPage (page, _pages[page].topPosition);
                }
                else {
                    ScrollToPage (page, _pages[page].bottomPosition);
                }
            }
            else {
                if (_pages[_currentPage].special) {
                    if (_currentPage == 0) {
                        ScrollToPosition (_pages[page].topPosition);
                    }
                    else {
                        ScrollToPosition (_pages[page].bottomPosition);
                    }
                }
                else {
                    if (finishPosition > _pages[page].topPosition) {
                        ScrollToPosition (_pages[page].topPosition);
                    }
                    else if (finishPosition < _pages[page].bottomPosition) {
                        ScrollToPosition (_pages[page].bottomPosition);
                    }
                }
            }

            OnChangePage (page);
        }
        else {
            if (_currentCoroutine != null) {
                StopCoroutine (_currentCoroutine);
            }

            if (page >= 0 && page <= _pagesCount - 1) {
                // A forced jump shows the page's top, except when there is more than one page and
                // the last page is shorter than the viewport; then it shows that page's bottom.
                if (_pagesCount == 1 || page < _pagesCount - 1 || _pages[page].rectTransform.rect.height >= viewport.rect.height) {
                    verticalNormalizedPosition = _pages[page].topPosition;
                }
                else {
                    verticalNormalizedPosition = _pages[page].bottomPosition;
                }

                OnChangePage (page);
            }
            else {
                SetPage (0, finishPosition);
            }
        }
    }

    private void OnChangePage (int page) {
        // The first change reports -1 as the previous page.
        _previousPage = _currentPage;
        _currentPage = page;

        if (onPageChange != null) {
            onPageChange (page, _previousPage);
        }
    }

    #endregion
    #region ScrollToPosition

    private void ScrollToPosition (float finishPosition) {
        if (verticalNormalizedPosition > finishPosition) {
            ScrollToPosition (finishPosition, -1);
        }
        else {
            ScrollToPosition (finishPosition, 1);
        }
    }

    private void ScrollToPosition (float position, float currentVelocity) {
        if (_scrollToPositionCoroutine != null) {
            StopCoroutine (_scrollToPositionCoroutine);
        }

        // Coroutines cannot run on an inactive object, so the position is set directly in that
        // case.
        if (gameObject.activeInHierarchy) {
            _scrollToPositionCoroutine = StartCoroutine (ScrollToPositionCoroutine (position, currentVelocity));
        }
        else {
            verticalNormalizedPosition = position;
        }
    }

    private IEnumerator ScrollToPositionCoroutine (float position, float currentVelocity) {
        // inertia stays off until the next OnBeginDrag, so ScrollRect's own deceleration does not
        // move content after the snap.
        inertia = false;
        float currentElasticity = elasticity;

        float currentVerticalNormalizedPosition = verticalNormalizedPosition;

        while (!_onDrag && Math.Abs (currentVerticalNormalizedPosition - position) > 0.001f) {
            // smoothTime is the ScrollRect's elasticity. The loop ends within 0.001 of the target
            // or as soon as a drag starts, and it tracks its own copy of the position instead of
            // rereading verticalNormalizedPosition.
            float newPosition = Mathf.SmoothDamp (currentVerticalNormalizedPosition, position, ref currentVelocity, currentElasticity, Mathf.Infinity, Time.deltaTime);
            verticalNormalizedPosition = currentVerticalNormalizedPosition = newPosition;

            yield return null;
        }

        _scrollToPositionCoroutine = null;
    }

    #endregion
    #region GetFinishPosition

    private IEnumerator GetFinishPosition (float position, float currentVelocity, float rate, float time, Action<float> callback) {
        double newPosition = 0;

        // Repeats, on a worker task, the per-frame decay ScrollRect applies to velocity: each step
        // scales velocity by rate raised to the frame time and adds the distance covered, stopping
        // below 1 px/s. With 2000 px/s, rate 0.135 and 0.016 s, each step keeps about 97% of the
        // velocity and the total is about 980 px.
        Task<float> calculateFinishPositionTask = Task.Factory.StartNew (() => {
            while (true) {
                currentVelocity *= (float) Math.Pow (rate, time);

                if (Mathf.Abs (currentVelocity) < 1) {
                    break;
                }

                newPosition += currentVelocity * time;
            }

            return position + (float) newPosition;
        });

        yield return new WaitUntil (() => calculateFinishPositionTask.IsCompleted || calculateFinishPositionTask.IsFaulted);

        callback (calculateFinishPositionTask.Result);

        _currentCoroutine = null;
    }

    #endregion
    #region Custom

    public void ChangePage (int page) {
        // Out-of-range indices are ignored. A finishPosition of 0 lies at or below every page, so
        // a normal target reached from a normal page snaps to its bottom value when that value is
        // above 0.
        if (page >= 0 && page < _pagesCount) {
            SetPage (page, 0);
        }
    }

    public int CurrentPage () {
        return _currentPage;
    }

    public void StartScreenChange () {
    }
    #endregion
    #region IScrollSnap

    public void SetLerp (bool value) {}

    #endregion
    #region Setting start page

    /// <summary>
    /// Открытие стартовой страницы
    /// </summary>
    public void OpenStartPage () {
        // A start page that is already current and at rest is left alone; otherwise the paginator
        // jumps to it with force. Without a valid start page, page 0 opens only if no page is open
        // yet.
        if (m_StartPage != null && (_pages.Any(i => i.rectTransform == m_StartPage))) {
            int page = _pages.FindIndex(i => i.rectTransform == m_StartPage);
            if(_currentPage != page || Vector2.Distance(velocity, Vector2.zero) > 0.001f)
                SetPage(page, 0f, true);
        }
        else if (_currentPage < 0 && _pagesCount > 0) {
            SetPage(0, 0f, true);
        }
    }

    /// <summary>
    /// Устанавливаем новую стартовую страницу
    /// </summary>
    public void SetStartPage (RectTransform page) {
        // Transforms that are not among the collected pages are ignored, so this only takes effect
        // after Init.
        if ((_pages.Any (i => i.rectTransform == page))) {
            m_StartPage = page;
        }
    }
    #endregion
}
