/*
 * Pools item views for a ScrollRect so that only entries near the viewport own a live view. Each
 * data item T is stored in _items with an anchored position. Views U come from the _disabledRects
 * queue or are instantiated, CreateRect binds them to an item, and they return to the queue when
 * their item leaves the visible range. The content's layout group and size fitter place the first
 * items. Once a row is full and AddItem is asked to disable them, they are switched off, their
 * positions are captured, and later positions come from GetPosition and GetDistance. Every scroll
 * event reruns UpdateItemsVisibility against margins set in Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Briralix.Polygon2d;

namespace Briralix.Polygon2d
{
    public class UI_ScrollRectPool<U, T> : MonoBehaviour where U : UIImagePoolItem where T : IPoolItem
    {
        #region Vars
        /// <summary>
        /// When true, Awake skips Init, and the caller must call ReInit to attach the scroll
        /// listener and set the margins.
        /// </summary>
        [SerializeField] protected bool _initByUser;
        [SerializeField] protected U _baseItem;
        [SerializeField] protected ScrollRect _scrollRect;
        [SerializeField] protected RectTransform _content;
        /// <summary>
        /// Scales the item size that is added to the visibility margin, so larger values keep views
        /// alive further outside the viewport.
        /// </summary>
        [SerializeField] protected float _sizeFactor = 1.0f;
        [SerializeField] protected int _columns = 1;
        /// <summary>
        /// When false, switching the layout components back on still leaves
        /// _hasDisabledGridComponents false, so manual positioning and culling stay in force.
        /// </summary>
        [SerializeField] protected bool _needDisabledGridComponents = true;

        protected LayoutElement _layoutElement;
        protected ContentSizeFitter _contentSizeFitter;
        protected LayoutGroup _layoutGroup;

        protected bool _isVertical;
        protected bool _isHorizontal;

        /// <summary>
        /// Half the viewport size plus one scaled item size, measured from the scroll rect's pivot.
        /// An item outside this range loses its view.
        /// </summary>
        protected float _disableMarginX;
        protected float _disableMarginY;

        protected bool _listened;
        /// <summary>
        /// True means Init has not run yet. Init clears it, so the listener and margins are set up
        /// only once.
        /// </summary>
        protected bool _hasInit = true;
        /// <summary>
        /// Despite its name, true means the layout group and size fitter still position the
        /// content. While it is true, culling is skipped, and AddItem gives a view only to the
        /// first row or to items added with disable false.
        /// </summary>
        protected bool _hasDisabledGridComponents = true;

        private Vector2 _padding = Vector2.zero;

        /// <summary>
        /// Every item with its anchored position inside _content. Item Id equals its insertion
        /// index.
        /// </summary>
        protected readonly Dictionary<T, Vector2> _items = new Dictionary<T, Vector2>();
        protected readonly Dictionary<T, U> _enabledItems = new Dictionary<T, U>();
        /// <summary>
        /// Views that are no longer bound to an item, reused by CreateRect before a new view is
        /// instantiated.
        /// </summary>
        protected readonly Queue<U> _disabledRects = new Queue<U>();
        /// <summary>
        /// Every instantiated view's RectTransform, pooled or not, so ClearItems can destroy them
        /// all and size calculations can read one item's size.
        /// </summary>
        protected readonly List<RectTransform> _rects = new List<RectTransform>();
        /// <summary>
        /// Scratch queues refilled on each visibility pass, so activation can run after all
        /// deactivations.
        /// </summary>
        protected readonly Queue<T> _forActivate = new Queue<T>();
        protected readonly Queue<T> _forDeactivate = new Queue<T>();
        #endregion

        #region Actions
        #endregion

        #region Functions
        public void SetScrollRect(ScrollRect scrollRect)
        {
            _scrollRect = scrollRect;
        }

        public void SetContent(RectTransform content)
        {
            _content = content;
        }

        /// <summary>
        /// If no ScrollRect is assigned, the one on this GameObject is used along with its content.
        /// CheckGrids then caches the scroll axes and layout components before Init needs them.
        /// </summary>
        protected virtual void Awake()
        {
            if (_scrollRect == null)
            {
                _scrollRect = GetComponent<ScrollRect>();
                if (_scrollRect != null)
                {
                    _content = _scrollRect.content;
                }
            }
            CheckGrids();

            if (_initByUser)
            {
                return;
            }

            Init();
        }

        /// <summary>
        /// Init does nothing after its first run, so on later calls this only recomputes which
        /// items should have views.
        /// </summary>
        public virtual void ReInit()
        {
            Init();
            UpdateItemsVisibility();
        }

        protected virtual void Init()
        {
            if (_hasInit)
            {
                if (_scrollRect != null)
                {
                    _hasInit = false;

                    // The listener is attached only while the object is active. Otherwise OnEnable
                    // attaches it later, and _listened prevents a second subscription.
                    if (gameObject.activeInHierarchy)
                    {
                        _scrollRect.onValueChanged.AddListener(OnScroll);
                        _listened = true;
                    }

                    switch (_initByUser)
                    {
                        default:
                            RectTransform rect = _baseItem.GetRectTransform;
                            if (_isVertical)
                            {
                                // For example, a viewport 800 high with items 200 high and a
                                // factor of 1 gives 600, so items stay live while their local y is
                                // between -600 and 600.
                                _disableMarginY = _scrollRect.GetComponent<RectTransform>().rect.height / 2.0f + rect.rect.height * _sizeFactor;
                            }

                            if (_isHorizontal)
                            {
                                _disableMarginX = _scrollRect.GetComponent<RectTransform>().rect.width / 2.0f + rect.rect.width * _sizeFactor;
                            }
                            break;
                    }
                }
                else
                {
                    Debug.LogError("UI_ScrollRectOcclusion => No ScrollRect component found");
                }
            }
        }

        /// <summary>
        /// Public so that callers that replace the scroll rect or content through the setters can
        /// refresh the cached axes and components.
        /// </summary>
        public virtual void CheckGrids()
        {
            _isHorizontal = _scrollRect.horizontal;
            _isVertical = _scrollRect.vertical;

            if (_content != null)
            {
                _layoutGroup = _content.GetComponent<LayoutGroup>();
                _contentSizeFitter = _content.GetComponent<ContentSizeFitter>();
                _layoutElement = _content.GetComponent<LayoutElement>();
            }
        }

        /// <summary>
        /// If the layout components are already off, culling runs. Otherwise every item without a
        /// view gets one again, because OnDisable returned them all to the pool.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (_scrollRect != null && _listened == false)
            {
                _scrollRect.onValueChanged.AddListener(OnScroll);
                _listened = true;

                if (_hasDisabledGridComponents == false)
                {
                    UpdateItemsVisibility();
                }
                else
                {
                    EnableAllItems();
                }
            }
        }

        /// <summary>
        /// Returns every live view to the pool so nothing stays bound while hidden. OnEnable
        /// rebuilds the views from _items.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (_scrollRect != null && _listened)
            {
                _scrollRect.onValueChanged.RemoveListener(OnScroll);
                _listened = false;
            }

            DisableAllItems();
        }

        /// <summary>
        /// Destroys every instantiated view, including pooled ones, and then empties all
        /// collections. The layout components are turned back on, and the flag is forced to true
        /// whatever _needDisabledGridComponents says, so the next batch starts layout-driven.
        /// </summary>
        public virtual void ClearItems()
        {
            foreach (RectTransform rect in _rects)
            {
                Destroy(rect.gameObject);
            }

            _rects.Clear();
            _items.Clear();
            _disabledRects.Clear();
            _enabledItems.Clear();

            SetStatusGridComponents(true);
            _hasDisabledGridComponents = true;
        }

        /// <summary>
        /// Both the view and its item are deactivated, keeping item.Status consistent with having
        /// no view. The dictionary is cleared after the loop because it cannot change during
        /// enumeration.
        /// </summary>
        protected virtual void DisableAllItems()
        {
            foreach (KeyValuePair<T, U> kvp in _enabledItems)
            {
                kvp.Value.Deactivate();
                kvp.Key.Deactivate();
                _disabledRects.Enqueue(kvp.Value);
            }

            _enabledItems.Clear();
        }

        protected virtual void EnableAllItems()
        {
            foreach (KeyValuePair<T, Vector2> kvp in _items)
            {
                if (kvp.Key.Status == false)
                {
                    CreateRect(kvp.Key);
                    kvp.Key.Activate();
                }
            }
        }

        /// <summary>
        /// The position is computed before the item is inserted, because GetPosition and
        /// GetDistance derive it from the current _items.Count.
        /// </summary>
        public virtual void AddItem(T item, bool disable = true)
        {
            Vector2 position = GetPosition(disable);

            if (_hasDisabledGridComponents && disable && _items.Count >= _columns)
            {
                SetStatusGridComponents(false);
            }

            if (!_items.ContainsKey(item))
            {
                // Ids follow insertion order, starting at 0.
                item.Id = _items.Count;
                _items.Add(item, position);
                // The count already includes this item, so with 3 columns the first three items
                // always get a view, even before culling is active.
                if (!disable || GetStatusItem(position) || _items.Count <= _columns)
                {
                    CreateRect(item);
                    item.Activate();
                }
            }
            else
            {
                // A duplicate item keeps its Id and its view and only gets the new position. That
                // view is not moved until it is next bound.
                _items[item] = position;
            }
        }

        public virtual void UpdateContentSize()
        {
            UpdateContentSize(Vector2.zero);
        }

        /// <summary>
        /// Needs at least one instantiated view to read the item size from, and does nothing
        /// otherwise.
        /// </summary>
        public virtual void UpdateContentSize(Vector2 advSize)
        {
            if (_rects.Count != 0)
            {
                Vector2 size = (_rects[0].sizeDelta * (float)_items.Count) / (float)_columns;

                if (_items.Count > 0)
                {
                    // Vertical example: the first item is at y -50 and the last at y -1150, with
                    // padding 20 and item height 100, giving 1100 + 20 + 100 = 1220. The
                    // horizontal span is negated because later items there have larger x.
                    size = (_items.First().Value - _items.Last().Value) * (_scrollRect.horizontal ? -1 : 1) + GetPadding() + _rects[0].sizeDelta;
                }

                // Only the scrolling axes are rewritten, and the other dimension keeps its current
                // size.
                _content.sizeDelta = new Vector2(_scrollRect.horizontal ? size.x : _content.sizeDelta.x, _scrollRect.vertical ? size.y : _content.sizeDelta.y);
                _content.sizeDelta += advSize;

                // The layout element mirrors the content height, so a parent layout sees the
                // computed size.
                if (_layoutElement != null)
                {
                    _layoutElement.preferredHeight = _content.sizeDelta.y;
                }
            }
        }

        /// <summary>
        /// Returns Vector2.up, that is (0,1), for an item that is not in the pool.
        /// </summary>
        public virtual Vector2 GetPosition(T item)
        {
            if (_items.ContainsKey(item))
            {
                return _items[item];
            }
            return Vector2.up;
        }

        public virtual Vector2 GetPosition(bool disabled)
        {
            if (_hasDisabledGridComponents && disabled && _items.Count >= _columns)
            {
                SetStatusGridComponents(false);
            }

            // While layout still drives placement, the content's anchoredPosition is returned
            // instead. The real position is captured from the view when
            // SetStatusGridComponents(false) runs.
            if (_hasDisabledGridComponents == false)
            {
                // With 3 columns and 3 items, a new row starts, so the offset is taken from index
                // 0, the first item of the last row. With 4 items it is taken from index 3, the
                // previous item. In vertical scrolling the distance is negated so that rows go
                // down.
                return AdvancedMethods.ElementAt(_items, _items.Count - (CheckNewColumn() ? _columns : 1)).Value + GetDistance() * (_scrollRect.vertical ? -1 : 1);
            }
            return _content.anchoredPosition;
        }

        /// <summary>
        /// True when the item count is a multiple of the column count, meaning the next item opens
        /// a new row.
        /// </summary>
        protected virtual bool CheckNewColumn()
        {
            return _items.Count % _columns == 0;
        }

        /// <summary>
        /// The sum of left plus right and top plus bottom layout padding, cached once items exist.
        /// A zero result is recomputed on each call because zero is also the unset value.
        /// </summary>
        protected virtual Vector2 GetPadding()
        {
            if (_padding == Vector2.zero && _items.Count > 0)
            {
                float width = 0.0f, height = 0.0f;

                if (_layoutGroup)
                {
                    width = _layoutGroup.padding.left + _layoutGroup.padding.right;
                    height = _layoutGroup.padding.top + _layoutGroup.padding.bottom;
                }
                _padding = new Vector2(width, height);
            }
            return _padding;
        }

        /// <summary>
        /// Builds the step from a reference item to the next one out of the first view's size and
        /// the layout spacing. Without views it returns zero.
        /// </summary>
        protected virtual Vector2 GetDistance()
        {
            Vector2 distance = Vector2.zero;

            if (_rects.Count > 0)
            {
                float xDistance = 0.0f, deltaWidth = 0.0f, xDeltaHeight = 0.0f, yDistance = 0.0f;

                if (_layoutGroup != null)
                {
                    if (_layoutGroup is GridLayoutGroup)
                    {
                        GridLayoutGroup group = _layoutGroup as GridLayoutGroup;

                        switch (group.constraint)
                        {
                            // Fixed-column example, cell 100 by 100, spacing 10, vertical: within
                            // a row the distance is (-110, 0), negated to 110 to the right. On a
                            // new row it is (0, 110), negated to 110 down.
                            case GridLayoutGroup.Constraint.FixedColumnCount:
                                if (!CheckNewColumn())
                                {
                                    xDistance = -group.spacing.x;
                                    deltaWidth -= _rects[0].sizeDelta.x;
                                    xDeltaHeight = -_rects[0].sizeDelta.y;
                                }
                                else
                                {
                                    yDistance = group.spacing.y;
                                }
                                break;

                            // For the other constraints both the x and y spacing are applied in
                            // one step.
                            default:
                                xDistance = -group.spacing.x;
                                deltaWidth -= _rects[0].sizeDelta.x;
                                yDistance = group.spacing.y;
                                break;
                        }

                        deltaWidth -= _rects[0].sizeDelta.x;
                    }
                    else if (_layoutGroup is HorizontalLayoutGroup)
                    {
                        xDistance = (_layoutGroup as HorizontalLayoutGroup).spacing;
                        xDeltaHeight = -_rects[0].sizeDelta.y;
                    }
                    else if (_layoutGroup is VerticalLayoutGroup)
                    {
                        yDistance = (_layoutGroup as VerticalLayoutGroup).spacing;
                        deltaWidth -= _rects[0].sizeDelta.x;
                    }
                }
                // For a horizontal group with width w and spacing s this is (w + s, 0). For a
                // vertical group with height h it is (0, h + s), which GetPosition negates to move
                // down.
                distance = new Vector2(deltaWidth, xDeltaHeight) + new Vector2(xDistance, yDistance) + _rects[0].sizeDelta;
            }
            return distance;
        }

        /// <summary>
        /// Public so callers can hand placement back to the layout or take it over.
        /// </summary>
        public virtual void SetStatusGridComponents(bool status)
        {
            if (_layoutGroup)
            {
                _layoutGroup.enabled = status;
            }

            if (_contentSizeFitter)
            {
                _contentSizeFitter.enabled = status;
            }

            _hasDisabledGridComponents = status && _needDisabledGridComponents;

            // The positions the layout group last produced for live views are copied into _items,
            // so manual placement continues from where the layout left off.
            if (status == false)
            {
                foreach (KeyValuePair<T, U> kvp in _enabledItems)
                {
                    _items[kvp.Key] = kvp.Value.GetRectTransform.anchoredPosition;
                }
            }
        }

        protected virtual void OnScroll(Vector2 pos)
        {
            UpdateItemsVisibility();
        }

        /// <summary>
        /// Items are classified first and changed afterwards. Deactivations run before activations,
        /// so freed views return to the pool and can be reused in the same pass instead of new ones
        /// being instantiated.
        /// </summary>
        protected virtual void UpdateItemsVisibility()
        {
            // No culling while the layout drives positions, since the stored positions are not yet
            // final.
            if (_hasDisabledGridComponents)
            {
                return;
            }

            _forActivate.Clear();
            _forDeactivate.Clear();
            bool status;
            foreach (KeyValuePair<T, Vector2> kvp in _items)
            {
                status = GetStatusItem(kvp.Value);

                if (kvp.Key.Status != status)
                {
                    if (status)
                    {
                        _forActivate.Enqueue(kvp.Key);
                    }
                    else
                    {
                        _forDeactivate.Enqueue(kvp.Key);
                    }
                }
            }

            // An item can be flagged active without owning a view, so the view is returned only if
            // one exists, while the item is deactivated in either case.
            while (_forDeactivate.Count != 0)
            {
                T item = _forDeactivate.Dequeue();

                if (_enabledItems.ContainsKey(item))
                {
                    _enabledItems[item].Deactivate();
                    _disabledRects.Enqueue(_enabledItems[item]);
                    _enabledItems.Remove(item);
                }
                item.Deactivate();
            }

            while (_forActivate.Count != 0)
            {
                T item = _forActivate.Dequeue();

                // Rechecked because an item's Status may have changed since it was queued.
                if (item.Status == false)
                {
                    CreateRect(item);
                    item.Activate();
                }
            }
        }

        /// <summary>
        /// The item must already be in _items, since its stored position is read by key and a
        /// missing key throws. It must not already own a view, since adding to _enabledItems would
        /// throw on the duplicate.
        /// </summary>
        protected virtual U CreateRect(T item)
        {
            U rect;
            if (_disabledRects.Count != 0)
            {
                rect = _disabledRects.Dequeue();
            }
            else
            {
                rect = Instantiate(_baseItem, _content);
                // New views are recorded here so ClearItems can destroy them even while they sit
                // in the pool.
                _rects.Add(rect.GetRectTransform);
            }

            if (rect != null)
            {
                rect.Activate(item, _columns);
                rect.GetRectTransform.anchoredPosition = _items[item];
                _enabledItems.Add(item, rect);
            }
            return rect;
        }

        protected virtual bool GetStatusItem(RectTransform item)
        {
            return GetStatusItem(item.position);
        }

        /// <summary>
        /// The content-local position is converted through world space into the scroll rect's local
        /// space, so the test takes the current scroll offset into account.
        /// </summary>
        protected virtual bool GetStatusItem(Vector2 position)
        {
            Vector3 localPos = _scrollRect.transform.InverseTransformPoint(_content.TransformPoint(position));

            // Only the axes the scroll rect moves along are tested. A scroll rect with neither
            // axis enabled reports every item as hidden.
            if (_isVertical && _isHorizontal)
            {
                if (localPos.y < (-_disableMarginY) || localPos.y > _disableMarginY ||
                    localPos.x < (-_disableMarginX) || localPos.x > _disableMarginX)
                {
                    return false;
                }
                return true;
            }
            else
            if (_isVertical)
            {
                if (localPos.y < (-_disableMarginY) || localPos.y > _disableMarginY)
                {
                    return false;
                }
                return true;
            }
            else
            if (_isHorizontal)
            {
                if (localPos.x < (-_disableMarginX) || localPos.x > _disableMarginX)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region Coroutines
        #endregion
    }
}
