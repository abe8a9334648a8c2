/*
 * A category page built on the pooled image list that its tab controller shows and hides, and that
 * binds its pooled scroll views to a scroll rect supplied from outside. The scroll-rect overloads
 * of Initialize store the rect and pass on to the base list initialization. The parameterless
 * override, when a rect is set and signals are not yet initialized, points every pooled scroll
 * view at that rect and uses the rect's ScrollRectEnsureVisible. A static last-item key, taken
 * when any page is disabled, lets ReturnToScrollPosition scroll back to that item later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Briralix.Polygon2d
{
    public class UICategoryTabPageWithPool : UIImageListWithPool
    {
        public virtual RectTransform Content
        {
            get { return _rectTransform != null ? _rectTransform : _rectTransform = this.GetComponent<RectTransform>(); }
        }

        public override void Initialize()
        {
            // Skipped once _initializeSignals is set or when no shared scroll rect was supplied.
            if (!_initializeSignals && _scrollRect != null)
            {
                foreach (var scrollViewWithPool in GetScrollViewsWithPool)
                {
                    scrollViewWithPool.SetScrollRect(_scrollRect);
                    // Each pooled view uses its own RectTransform as content while scrolling
                    // through the shared rect.
                    scrollViewWithPool.SetContent(scrollViewWithPool.GetComponent<RectTransform>());
                    scrollViewWithPool.CheckGrids();
                }
                // Replaces the ensure-visible list with the single component found on the shared
                // rect.
                _scrollRectEnsureVisible = new[]{_scrollRect.GetComponent<ScrollRectEnsureVisible>()};
            }
            base.Initialize();
        }

        public virtual void Initialize(string listType, Dictionary<string, ImageModel> items, ScrollRect scrollRect, Action<bool> callback)
        {
            // Stored first so the rest of initialization sees the shared rect.
            _scrollRect = scrollRect;
            Initialize(listType, items, callback);
        }

        public virtual void Initialize(string listType, List<string> keys, ScrollRect scrollRect, Action<bool> callback)
        {
            _scrollRect = scrollRect;
            Initialize(listType, keys, callback);
        }

        public virtual void Activate()
        {
            SetStatus(true);
        }
        public virtual void Deactivate()
        {
            SetStatus(false);
        }

        protected virtual IEnumerator ReturnToScrollPosition()
        {
            yield return null;

            // Runs a frame later and clears _lastItem before scrolling, so the restore happens
            // once; an empty key or one missing from this page's items does nothing.
            if(!string.IsNullOrEmpty(_lastItem) && _items.ContainsKey(_lastItem))
            {
                var item = _items[_lastItem];
                _lastItem = string.Empty;
                var itemPosition = _scrollViewPool.GetPosition(item);
                _scrollRectEnsureVisible.First().ScrollToItem(itemPosition, false);
            }
        }

        /// <summary>
        /// Static, so every page shares it and the most recently disabled page sets it.
        /// </summary>
        private static string _lastItem = null;

        private void OnDisable()
        {
            // Records RuntimeGameConfig's current image key at the moment this page is disabled.
            _lastItem = RuntimeGameConfig.ImageItemKey;
        }

        protected virtual void SetStatus(bool status)
        {
            // Alpha 0 alone would leave the page clickable, so interactable and raycast blocking
            // follow the status too.
            _canvasGroup.alpha = status ? 1 : 0;
            _canvasGroup.interactable = _canvasGroup.blocksRaycasts = status;
            Content.gameObject.SetActive(status);

            foreach (var item in GetScrollViewsWithPool)
            {
                // Pooled views are enabled or disabled with the page, and each content size is
                // refreshed for the new state.
                item.enabled = status;
                item.UpdateContentSize();
            }
        }

        [SerializeField] protected CanvasGroup _canvasGroup;

        protected RectTransform _rectTransform;
        protected ScrollRect _scrollRect;
    }
}
