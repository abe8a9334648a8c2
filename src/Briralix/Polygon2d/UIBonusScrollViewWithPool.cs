/*
 * Pooled scroll view with an extra "more" tile kept after the pooled items; a click on its button
 * runs the callback the owning page supplies through SetAction.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class UIBonusScrollViewWithPool : ScrollViewWithPool
    {
        [SerializeField] protected Button _moreButton;
        [SerializeField] protected RectTransform _moreItem;
        [SerializeField] protected RectTransform _moreItemContent;

        protected Action _moreAction;
        
        protected override void Awake()
        {
            base.Awake();
            _moreButton.onClick.AddListener(OnMoreClick);
        }

        public void SetAction(Action callback)
        {
            _moreAction = callback;
        }
        
        public virtual void AddMoreItem(int id, bool disable = false)
        {
            // Moves the tile to the last sibling position so it follows every pooled item.
            _moreItem.transform.SetSiblingIndex(_moreItem.transform.parent.childCount);
            var v2 = GetPosition(disable);
            _moreItem.gameObject.SetActive(true);
            
            if (_hasDisabledGridComponents && disable && _items.Count >= _columns)
            {
                SetStatusGridComponents(false);
            }

            // When disabled, the layout group stops placing the tile, and the position computed
            // above is used instead.
            _moreItem.GetComponent<LayoutElement>().ignoreLayout = disable;
            _moreItem.anchoredPosition = v2;

            if (id % 2 == 1)
            {
                // Odd ids shift the content down by half of the tile height plus 10, so a 200-unit
                // tile moves 105 down.
                _moreItemContent.anchoredPosition = new Vector2(0f, -((_moreItem.sizeDelta.y + 10f) / 2f));
            }
            else
            {
                _moreItemContent.anchoredPosition = Vector2.zero;
            }
        }

        protected virtual void OnMoreClick()
        {
            // Does nothing until SetAction has been called.
            if (_moreAction != null) _moreAction();
        }
    }
}
