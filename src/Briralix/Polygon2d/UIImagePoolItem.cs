/*
 * Pooled list item views and their data. ImagePoolItem carries the list type and image entry for
 * one slot, on top of IPoolItem's id and active flag. UIImagePoolItem.Activate binds that data,
 * places the container and runs the enable logic itself, since OnEnable is emptied here;
 * Deactivate runs the disable logic.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class ImagePoolItem : IPoolItem
    {
        public string ListType;
        public KeyValuePair<string, ImageModel> Item { get; set; }
    }

    public abstract class IPoolItem
    {
        public int Id { get; set; }
        public bool Status { get; private set; }
        
        public void Activate()
        {
            Status = true;
        }
        
        public void Deactivate()
        {
            Status = false;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class UIImagePoolItem : UIImageItem, IPoolRect<IPoolItem>
    {
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private float _verticalSpace;

        public RectTransform GetRectTransform => _rectTransform;

        public void Activate(IPoolItem item, int column)
        {
            SetItem(((ImagePoolItem)item).ListType, ((ImagePoolItem)item).Item);

            // With more than one column and _verticalSpace set, ids with remainder 1 are pushed
            // down by half a cell. Example: container height 300 and space 20 give y -160.
            if (column > 1 && _verticalSpace > 0 && item.Id % column == 1)
            {
                Container.anchoredPosition = new Vector2(0, -((Container.sizeDelta.y + _verticalSpace) / 2f));
            }
            else
            {
                Container.anchoredPosition = Vector2.zero;
            }
            
            foreach (var anim in _previewTweeners)
            {
                anim.InitializeValues(true);
            }

            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            
            OnEnableAction();
        }

        public void Deactivate()
        {
            OnDisableAction();
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }
    }
}
