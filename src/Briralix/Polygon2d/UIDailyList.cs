/*
 * Builds a scrolling daily calendar of images laid out by hand in two columns, with a month header
 * item that takes the first cell of each month. SetItemToVerticalGroup and SetItem place every
 * created item at a running y position and grow the content height to match. MoveToDate and
 * MoveDelta tween the content to a given day, first creating more items if that day is not built
 * yet. Position changes start WaitForEndOfScrolling, which runs until the content settles and
 * reports movement, month changes and the end of scrolling through the Ev actions.
 * UpdateTopPadding shifts all items when the top padding changes, and puts the shift off while the
 * pointer is held during a scroll.
 */
using Zenject;
using Newtonsoft.Json;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class UIDailyList : UIPreviewImageList
    {
        public Action<float, float> EvScrolled;
        public Action EvInitialized;
        public Action EvFinishedScrolling;
        public Action<DateTime> EvNewMonthScrolled;

        [SerializeField] private UIDailyMonthItem monthItemPrefab;
        /// <summary>
        /// Used instead of the normal item for premium images when there is no subscription.
        /// </summary>
        [SerializeField] private UIDailyImageItem lockedDailyImageItem;

        [SerializeField] private int topPadding;
        [SerializeField] private int bottomPadding;

        [SerializeField] private float hSpacing;
        [SerializeField] private float vSpacing;
        [SerializeField] private float itemWidth;
        [SerializeField] private float itemHeight;

        [SerializeField] private float monthSpacing;
        [SerializeField] private UIRectTransformTweenPosition positionTween;
        /// <summary>
        /// A released, settled scroll raises EvFinishedScrolling only when its velocity is below
        /// this value.
        /// </summary>
        [SerializeField] private float thresholdSpeed;

        /// <summary>
        /// Header last reported through EvNewMonthScrolled, so each change of month is raised once.
        /// </summary>
        private UIDailyMonthItem currentMonth;

        [Inject] private readonly IAPManager _iapManager;
        [Inject] private readonly CoroutineManager _coroutineManager;

        /// <summary>
        /// Every image in order; it can hold more entries than _items, which has only the items
        /// built so far.
        /// </summary>
        List<ImageModel> images = new List<ImageModel>();
        /// <summary>
        /// Month headers in creation order, so a lower index sits higher in the content.
        /// </summary>
        List<UIDailyMonthItem> monthes = new List<UIDailyMonthItem>();

        public List<ImageModel> Images { get => images; }

        private UnityEngine.UI.ScrollRect scrollRect;
        /// <summary>
        /// Set while WaitForMouseUpToUpdatePadding waits; padding shifts then add up in delta
        /// instead of being applied.
        /// </summary>
        protected bool mouseDown;
        protected float delta;
        
        /// <summary>
        /// Index of the next cell within the current month, header included; its parity picks the
        /// column.
        /// </summary>
        private int currentMonthItemId;
        /// <summary>
        /// Y of the current row, zero or below and falling as rows are added; UpdateHeight derives
        /// the content height from it.
        /// </summary>
        private float currentYPosition;

        /// <summary>
        /// True while a MoveDelta tween runs, so scroll tracking does not start during it.
        /// </summary>
        private bool moving;
        /// <summary>
        /// True while WaitForEndOfScrolling runs, so only one tracker exists at a time.
        /// </summary>
        protected bool scrolling;

        /// <summary>
        /// Content position last seen, used to measure movement from frame to frame.
        /// </summary>
        private Vector2 prevPosition;

        public float ScrollRectVelocity { get => scrollRect.velocity.y; }
        public float ContentPosition
        {
            get => _content.anchoredPosition.y;
        }

        protected override void Awake()
        {
            base.Awake();
            // The ScrollRect sits on the occlusion view object, and OnScroll hears each change of
            // its position.
            scrollRect = _scrollViewOcclusion.GetComponent<UnityEngine.UI.ScrollRect>();
            scrollRect.onValueChanged.AddListener(OnScroll);
            
            (_grid as VerticalLayoutGroup).padding.bottom = bottomPadding;

            prevPosition = _content.anchoredPosition;
        }

        /// <summary>
        /// Replaces the image list in the dictionary's order and resizes the content. In Daily mode
        /// it then jumps to the configured date, at once when active or on the next OnEnable
        /// through scrollToDate.
        /// </summary>
        public void SetImagesList(Dictionary<string, ImageModel> imgs)
        {
            images = imgs.Values.ToList();
            
            UpdateHeight();
            if (EvInitialized != null)
                EvInitialized();

            if (RuntimeGameConfig.CategoryItemKey == GameEnums.ImageListMode.Daily.ToString())
            {
                if (gameObject.activeInHierarchy)
                {
                    MoveToDate(RuntimeGameConfig.DailyDate);
                    if (EvNewMonthScrolled != null)
                        EvNewMonthScrolled(RuntimeGameConfig.DailyDate);
                }
                else
                {
                    scrollToDate = true;
                }
            }
        }

        /// <summary>
        /// Set when a jump to the daily date has to wait until the object is active.
        /// </summary>
        private bool scrollToDate = false;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (scrollToDate)
            {
                scrollToDate = false;
                MoveToDate(RuntimeGameConfig.DailyDate);
                if (EvNewMonthScrolled != null)
                    EvNewMonthScrolled(RuntimeGameConfig.DailyDate);
            }
        }

        public override void Initialize(string listType, Dictionary<string,ImageModel> items, Action<bool> callback = null)
        {
            // Headers from a previous build are dropped so GetCurrentMothItem sees only the new
            // ones.
            monthes.Clear();
            base.Initialize(listType, items, callback);
        }

        protected void SetItemsActive(bool value)
        {
            foreach (var item in _items.Values)
            {
                item.SetActive(value);
            }
        }

        public void MoveDelta(float delta)
        {
            // A move up, with delta zero or less, is skipped when the content is already within 1
            // unit of the top.
            if (delta <= 0 && _content.anchoredPosition.y < 1)
            {
                return;
            }

            // Stops inertia and marks the move so scroll tracking ignores the tween; items stay
            // hidden until it ends.
            scrollRect.velocity = Vector2.zero;
            moving = true;
            SetItemsActive(false);

            var targetPositionY = _content.anchoredPosition.y + delta;
            
            positionTween.SetFinishValue(new Vector2(_content.anchoredPosition.x, targetPositionY));
            positionTween.Reset();
            positionTween.Play(true, null, () =>
            {
                // Snaps to the exact target and rebases prevPosition so the tween is not counted
                // as user movement.
                _content.anchoredPosition = new Vector2(_content.anchoredPosition.x, targetPositionY);
                prevPosition = _content.anchoredPosition;
                moving = false;
                SetItemsActive(true);
            });
        }

        public void MoveToDate(DateTime date)
        {
            // Matches on year and day of year, so any time on the same calendar day counts; no
            // match leaves the list as it is.
            int itemId = images.FindIndex(i => i.DailyDate.Year == date.Year &&
                                                               i.DailyDate.DayOfYear == date.DayOfYear);

            if (itemId != -1)
            {
                if (itemId >= _items.Count)
                {
                    // The item is not built yet, so enough items are added to reach it plus one
                    // more page, and the move runs in the callback. Example: with 30 built, index
                    // 45 and 10 per page, 25 items are added.
                    AddItemsAmount(itemId - _items.Count + _countItemsPerPage, () => MoveDelta(GetDeltaHeightToItem(itemId)));
                }
                else
                {
                    MoveDelta(GetDeltaHeightToItem(itemId));
                }
            }
        }

        protected float GetDeltaHeightToItem(int index)
        {
            // Gives the change that places the item topPadding below the top: the target is the
            // item's distance below the first image plus topPadding. Example: first at 0, item at
            // -900, content at 100 and topPadding 20 give 900 - 100 + 20 = 820, so the content
            // ends at 920.
            return -((_items[images[index].Key].transform as RectTransform).anchoredPosition.y -
                     (_items[images[0].Key].transform as RectTransform).anchoredPosition.y) -
                   _content.anchoredPosition.y + topPadding;
        }

        protected void OnPaddingUpdated(float delta)
        {
            // Shifts every child of the content, headers included, along with the running row
            // position, so later items continue below the shifted ones.
            foreach (var item in _content.transform)
            {
                RectTransform tr = item as RectTransform;
                tr.anchoredPosition =
                    new Vector2(tr.anchoredPosition.x, tr.anchoredPosition.y + delta);
            }

            currentYPosition += delta;
            UpdateHeight();
        }

        public void UpdateTopPadding(int topPadding, bool moveContainer)
        {
            // Paddings are held negated here, and the applied padding becomes the serialized
            // topPadding plus the argument. Example: serialized 20, current 20 and argument 30
            // give prev -20, new -50, padding 50 and deltaTopPadding -30, which moves each item 30
            // down.
            var prevTopPadding = -(_grid as VerticalLayoutGroup).padding.top;
            var newTopPadding = -this.topPadding - topPadding;
            (_grid as VerticalLayoutGroup).padding.top = -newTopPadding;
            
            var deltaTopPadding = newTopPadding - prevTopPadding;

            if (scrolling)
            {
                // A drag is in progress, so the shift waits until the button is released, unless a
                // wait is already running.
                if (Input.GetMouseButton(0) && mouseDown == false)
                {
                    _coroutineManager.StartCoroutine(WaitForMouseUpToUpdatePadding());
                }
            }

            if (mouseDown)
            {
                delta += deltaTopPadding;
            }
            else
            {
                OnPaddingUpdated(deltaTopPadding);
                
                if (moveContainer)
                {
                    // Moving the content by the opposite amount keeps the visible items where they
                    // were on screen.
                    _content.anchoredPosition = 
                        new Vector2(_content.anchoredPosition.x, _content.anchoredPosition.y - deltaTopPadding);
                    prevPosition = _content.anchoredPosition;
                }
            }
        }

        protected IEnumerator WaitForMouseUpToUpdatePadding()
        {
            mouseDown = true;
            // Polls each frame while the button is held, then applies every shift gathered in
            // delta at once and moves the content to match.
            while (Input.GetMouseButton(0))
                yield return null;
            
            OnPaddingUpdated(delta);
            _content.anchoredPosition = 
                new Vector2(_content.anchoredPosition.x, _content.anchoredPosition.y - delta);
            prevPosition = _content.anchoredPosition;
            
            delta = 0;
            mouseDown = false;
        }

        protected override void SetItemToVerticalGroup(VerticalLayoutGroup layoutGroup, UIImageItem item)
        {
            // The first item, or one whose month differs from the last built item, starts a month
            // with a header in cell 0.
            if (_items.Count == 0 || IsNewMonth(_items.Last().Value, item))
            {
                if (_items.Count != 0)
                {
                    // An odd count means the last row holds only a left cell, so that row is
                    // closed without extra gap; otherwise the row is already closed and
                    // monthSpacing is added.
                    if (currentMonthItemId % 2 == 1)
                    {
                        currentYPosition -= itemHeight + vSpacing;
                    }
                    else
                    {
                        currentYPosition -= monthSpacing;
                    }
                }

                currentMonthItemId = 0;
                AddMonthItem((item as UIDailyImageItem).DailyDate);
            }

            // The header took cell 0, so a month's first image goes in the right cell and the row
            // steps down after it.
            SetItem(item);

            // Reports the position with zero movement each time an item is placed.
            if (EvScrolled != null)
                EvScrolled(0, _content.anchoredPosition.y);
        }

        protected void SetItem(MonoBehaviour item)
        {
            RectTransform rt = item.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0, currentYPosition);
            rt.anchorMax = new Vector2(0.5f, 1);
            rt.anchorMin = new Vector2(0.5f, 1);

            // Even cells go left and odd cells go right. The row steps down only after an odd
            // cell, so the two halves of a pair share a row.
            float direction = currentMonthItemId % 2 == 0 ? 1 : -1;
            // Both kinds of item get the same offset: with itemWidth 200 and hSpacing 10, an even
            // cell lands at x -110 and an odd one at x 110.
            if (item is UIImageItem)
            {
                (item.transform as RectTransform).anchoredPosition -=
                    new Vector2((itemWidth / 2f + hSpacing) * direction, 0);
            }
            else if (item is UIDailyMonthItem)
            {
                (item.transform as RectTransform).anchoredPosition -=
                    new Vector2((itemWidth / 2f + hSpacing) * direction, 0);
            }

            if (currentMonthItemId % 2 == 1)
                currentYPosition -= itemHeight + vSpacing;
            UpdateHeight();
            
            currentMonthItemId++;
        }

        protected bool IsNewMonth(UIImageItem prevImage, UIImageItem nextImage)
        {
            // Both items must be UIDailyImageItem, because the cast result is read directly.
            var prevDate = (prevImage as UIDailyImageItem).DailyDate;
            var nextDate = (nextImage as UIDailyImageItem).DailyDate;
            
            return prevDate.Year != nextDate.Year ||
                   prevDate.Month != nextDate.Month;
        }
        
        protected override void UpdateOcclusionView()
        {
            base.UpdateOcclusionView();
            UpdateHeight();
        }

        protected void UpdateHeight()
        {
            // Example: a row position of -600, bottomPadding 50 and itemHeight 200 give a content
            // height of 850.
            _content.sizeDelta = new Vector2(_content.sizeDelta.x, -currentYPosition + bottomPadding + itemHeight);
        }

        protected override UIImageItem CreateItem(KeyValuePair<string, ImageModel> item)
        {
            // A premium image without a subscription is shown with the locked item, bound to the
            // same entry.
            if (item.Value.Premium && !_iapManager.HasSubscription())
            {
                var tomorrow = CreateTomorrowItem();
                tomorrow.SetItem(_listType, item);
                
                return tomorrow;
            }

            return base.CreateItem(item);
        }

        protected UIImageItem CreateTomorrowItem()
        {
            return Instantiate(lockedDailyImageItem, _content);
        }

        protected void AddMonthItem(DateTime date)
        {
            UIDailyMonthItem monthItem = Instantiate(monthItemPrefab, _content);
            monthItem.SetDate(date);
            SetItem(monthItem);
            monthes.Add(monthItem);
        }

        protected void OnScroll(Vector2 data)
        {
            // Changes made while the velocity is under 1 do not start scroll tracking.
            if (scrollRect.velocity.magnitude < 1)
                return;
            
            OnPositionUpdated();
        }
        
        private float epsilon = 0.000001f;
        protected void OnPositionUpdated()
        {
            // Starts one tracker at a time, and none during a MoveDelta tween or while the object
            // is inactive.
            if (scrolling || moving)
                return;

            if (gameObject.activeInHierarchy)
            {
                scrolling = true;
                _coroutineManager.StartCoroutine(WaitForEndOfScrolling());
            }
        }

        protected IEnumerator WaitForEndOfScrolling()
        {
            int counter = 0;
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            while (true)
            {
                yield return null;
                
                // Each frame first reports a newly reached month header, then checks for motion.
                var temp = GetCurrentMothItem();
                if (currentMonth != temp && temp != null)
                {
                    currentMonth = temp;
                    EvNewMonthScrolled(currentMonth.Date);
                }

                Vector3 position = _content.anchoredPosition;
                
                // Counts frames with under 1 unit of movement on both axes and the button up.
                // Three such frames in a row, or an open preview, end the loop.
                if (Mathf.Abs(prevPosition.x - position.x) < 1 && Mathf.Abs(prevPosition.y - position.y) < 1 && !Input.GetMouseButton(0))
                {
                    counter++;
                }
                else
                {
                    counter = 0;
                }

                if (counter > 2 || _previewActive)
                {
                    break;
                }
                // Movement is reported as previous minus current y, so scrolling back toward the
                // top gives a positive value.
                if (EvScrolled != null)
                    EvScrolled(prevPosition.y - position.y, position.y);
                prevPosition = position;

                // Can fire on several frames: the button is up, no tween runs, speed is under
                // thresholdSpeed, and either the y velocity is not negative or the content is at
                // or above the top padding.
                if (!Input.GetMouseButton(0) && !moving && scrollRect.velocity.magnitude < thresholdSpeed && (scrollRect.velocity.y >= 0 || _content.anchoredPosition.y <= (_grid as VerticalLayoutGroup).padding.top))
                {
                    if (EvFinishedScrolling != null)
                        EvFinishedScrolling();
                }
            }

            scrolling = false;
        }

        private void OnDisable()
        {
            // Clears the flag so tracking can start again after the object is enabled.
            scrolling = false;
        }

        protected UIDailyMonthItem GetCurrentMothItem()
        {
            if (monthes.Count == 0)
                return null;
            
            // Scans from the last header upward and returns the lowest one whose top has scrolled
            // to or past the top of the view, else the first. Example: headers at 0, -1200 and
            // -2600 with the content at 1500 return the second.
            for (int i = monthes.Count - 1; i > -1; i--)
            {
                if (-(monthes[i].transform as RectTransform).anchoredPosition.y <= _content.anchoredPosition.y)
                {
                    return monthes[i];
                }
            }

            return monthes[0];
        }
    }
}
