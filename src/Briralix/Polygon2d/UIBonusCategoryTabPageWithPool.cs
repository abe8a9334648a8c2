/*
 * Category tab page with a "find more" entry point made of three parts: a panel shown when the
 * page ends up empty, a button, and a trailing tile in the bonus scroll view. The button and the
 * tile both open the find-more link, and each logs a different analytics event. After each batch
 * of items the tile is repositioned. Later batches also grow the content and scroll back to the
 * top.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class UIBonusCategoryTabPageWithPool : UICategoryTabPageWithPool
    {
        [SerializeField] private GameObject _morePanel;
        [SerializeField] private Button _moreButton;

        protected override void Awake()
        {
            base.Awake();
            
            _moreButton.onClick.AddListener(() =>
            {
                FindMoreClick();
                AnalyticsManager.LogFindMoreTapped();
            });

            if (_scrollViewPool is UIBonusScrollViewWithPool)
            {
                ((UIBonusScrollViewWithPool)_scrollViewPool).SetAction(() =>
                {
                    FindMoreClick();
                    AnalyticsManager.LogGetMoreTapped();
                });
            }
            
            var layoutElement = GetComponent<LayoutElement>();
            
            if (layoutElement != null)
            {
                // Makes the page at least one viewport tall, so it fills the visible scroll area
                // even when it holds few items.
                layoutElement.minHeight = GetComponentInParent<ScrollRect>().viewport.rect.height;
            }
        }

        public override void Initialize(string listType, System.Collections.Generic.Dictionary<string, ImageModel> items, System.Action<bool> callback)
        {
            base.Initialize(listType, items, result =>
            {
                // The panel appears only when the base reports that no items were created or
                // queued.
                _morePanel.SetActive(!result);
                callback(result);
            });
        }

        protected override void CreateItems(System.Collections.Generic.IEnumerable<global::Briralix.Polygon2d.ImagePoolItem> items, bool first = false)
        {
            base.CreateItems(items, first);

            if (_scrollViewPool is UIBonusScrollViewWithPool)
            {
                ((UIBonusScrollViewWithPool) _scrollViewPool).AddMoreItem(_keys.Count, !first && _items.Count > 1);
                
                if(!first)
                {
                    Activate();
                    // Adds a third of the viewport height as extra content room, so a 900-unit
                    // viewport gives 300 units; a normalized position of 1 is the top.
                    _scrollViewPool.UpdateContentSize(new Vector2(0f, _scrollRect.viewport.rect.height / 3f));
                    _scrollRect.verticalNormalizedPosition = 1f;
                }
            }
        }
        
        protected virtual void FindMoreClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);

            // Nothing opens when the remote config value is empty.
            if (!string.IsNullOrEmpty(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.find_more_link)))
            {
                InternetManager.OpenURL(_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.find_more_link));
            }
        }
    }
}
