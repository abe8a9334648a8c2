/*
 * Turns one category tab into an image list page. Initialize points the page's occlusion helper
 * and ensure-visible list at a shared ScrollRect before loading keys. Activate and Deactivate then
 * show or hide the page as a whole.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Briralix.Polygon2d
{
    public class UICategoryTabPage : UIImageList
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        private RectTransform _rectTransform;

        public RectTransform Content
        {
            // The page's own RectTransform is fetched once and cached, and it serves as the
            // occlusion content.
            get { return _rectTransform ? _rectTransform : _rectTransform = GetComponent<RectTransform>(); }
        }

        public void Initialize(string listType, List<string> keys, ScrollRect scrollRect, System.Action<bool> callback)
        {
            if (_scrollViewOcclusion != null)
            {
                _scrollViewOcclusion._scrollRect = scrollRect;
                _scrollViewOcclusion._content = Content;
                _scrollViewOcclusion.CheckGrids();
            }

            // This must be set before the base Initialize runs, because CreateItem reads the last
            // element of this array for every new item.
            _scrollRectEnsureVisible = new[] {scrollRect.GetComponent<ScrollRectEnsureVisible>()};
            Initialize(listType, keys, callback);
        }

        public void Activate()
        {
            SetStatus(true);
        }

        public void Deactivate()
        {
            SetStatus(false);
        }

        private void SetStatus(bool status)
        {
            _canvasGroup.alpha = status ? 1 : 0;
            _canvasGroup.interactable = _canvasGroup.blocksRaycasts = status;
            // Content is this object's own RectTransform, so hiding deactivates the page. While
            // the page is inactive, CreateItems stores new models in _newItems until OnEnable
            // builds them.
            Content.gameObject.SetActive(status);
            if (_scrollViewOcclusion != null)
            {
                _scrollViewOcclusion.enabled = status;
            }
        }
    }
}
