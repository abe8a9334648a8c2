/*
 * Loads image items from a list of keys page by page, places each one in the layout and registers
 * it with the occlusion helper, and reacts to selection and sharing signals. Initialize(listType,
 * keys, callback) filters keys against the image config and builds the first page through the base
 * Initialize. Later pages are added one frame late through the coroutine manager, when an item
 * near the end of the loaded set becomes enabled. Selecting an item sets _previewActive, which
 * steers the zoom handlers until zoom-out finishes. Injected services are read through static
 * properties backed by the first instance to run Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using JetBrains.Annotations;

namespace Briralix.Polygon2d
{
    public class UIImageList : UIImageLoadingList<UIImageItem, ImageModel>, IInitializable
    {
        [SerializeField] protected ScrollRectEnsureVisible[] _scrollRectEnsureVisible;

        [SerializeField] protected LayoutGroup _grid;
        [SerializeField] protected int _countItemsPerPage = 1;
        [SerializeField] private UICanvasAlphaTween _canvasGroupTweener;

        [Inject] private readonly RuntimeGameConfig runtimeGameConfig;
        [Inject] private readonly UIWhiteBackgroundImage whiteBackgroundTweener;
        [Inject] private readonly CoroutineManager coroutineManager;

        /// <summary>
        /// This is the first UIImageList to run Awake, and the static properties below return that
        /// instance's injected services to every list.
        /// </summary>
        private static UIImageList _instance;

        protected static RuntimeGameConfig _runtimeGameConfig
        {
            get { return _instance.runtimeGameConfig; }
        }

        protected static UIWhiteBackgroundImage _whiteBackgroundTweener
        {
            get { return _instance.whiteBackgroundTweener; }
        }

        protected static CoroutineManager _coroutineManager
        {
            get { return _instance.coroutineManager; }
        }

        /// <summary>
        /// Holds the filtered key order. Paging takes _items.Count as the index of the next key to
        /// load, so items are expected to be built in this order.
        /// </summary>
        protected List<string> _keys;
        /// <summary>
        /// True from an accepted item selection until the zoom-out finishes.
        /// </summary>
        protected bool _previewActive;

        protected override void Awake()
        {
            base.Awake();
            if (_instance == null)
            {
                _instance = this;
            }
        }

        /// <summary>
        /// Subscribes the six signal handlers, and Initialize(listType, keys, callback) calls it
        /// first.
        /// </summary>
        public virtual void Initialize()
        {
            _signalBus.Subscribe<OnUIImageEnableSignal>(OnImageEnable);
            _signalBus.Subscribe<OnUIImageItemSelectSignal>(OnImageItemSelect);
            _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
            _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
            _signalBus.Subscribe<OnSharingZoominFinishedSignal>(OnSharingZoominFinished);
            _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);
        }

        public virtual void Initialize(string listType, List<string> keys, [NotNull] Action<bool> callback)
        {
            Initialize();
            if (keys != null && keys.Any())
            {
                _keys = keys.ToList();
                // Keys with no entry in the image config are dropped, so paging only works on keys
                // that exist in the config.
                _keys = _keys.Where(i => _runtimeGameConfig.Images.Images.ContainsKey(i)).ToList();
                // Only the first page is built: _countItemsPerPage 6 with 20 valid keys gives 6
                // items. The base Initialize destroys any previous items before building these.
                var initItems = _keys.Take(_countItemsPerPage).ToDictionary(i => i, i => _runtimeGameConfig.Images.GetImage(i));
                Initialize(listType, initItems, callback);
            }
            else
            {
                // With no keys, nothing is cleared or built, so the callback reports items left
                // from earlier or still pending.
                callback.Invoke(_items.Count > 0 || _newItems.Count > 0);
            }
        }

        protected override void CreateItems(Dictionary<string, ImageModel> items)
        {
            // An inactive object defers: its models go into _newItems and are built when the base
            // OnEnable runs.
            if (gameObject.activeInHierarchy)
            {
                foreach (KeyValuePair<string, ImageModel> item in items)
                {
                    // Null models are skipped, but the first-build signal below still fires for
                    // them.
                    if (item.Value != null)
                    {
                        var itemImg = CreateItem(item, _firstInititalize);
                        if (itemImg != null)
                        {
                            // The layout offset is applied before the item is added to _items, so
                            // both placement helpers see only the count of earlier items.
                            if (_grid != null)
                            {
                                if (_grid is GridLayoutGroup)
                                {
                                    SetItemToGrid(_grid as GridLayoutGroup, itemImg);
                                }
                                else if (_grid is VerticalLayoutGroup)
                                {
                                    SetItemToVerticalGroup(_grid as VerticalLayoutGroup, itemImg);
                                }
                            }

                            // On a duplicate key the first item is kept, but the new object is
                            // still positioned and registered with occlusion.
                            if (!_items.ContainsKey(item.Key))
                            {
                                _items.Add(item.Key, itemImg);
                            }

                            if (_firstInititalize)
                            {
                                itemImg.gameObject.SetActive(true);
                            }

                            if (_scrollViewOcclusion != null)
                            {
                                _scrollViewOcclusion.AddItem(itemImg.GetComponent<RectTransform>(), false, _firstInititalize);
                            }
                        }
                    }

                    if (_firstInititalize)
                    {
                        // Fires once per model during the first build, not once per batch as in
                        // the base class.
                        _signalBus.Fire(new OnUIImageListEndDragSignal(this._listType));
                    }
                }
                UpdateOcclusionView();
            }
            else
            {
                foreach (KeyValuePair<string, ImageModel> item in items)
                {
                    if (!_newItems.ContainsKey(item.Key))
                    {
                        _newItems.Add(item.Key, item.Value);
                    }
                }
            }
        }

        protected void SetItemToGrid(GridLayoutGroup grid, UIImageItem item)
        {
            // Staggers cells. With constraintCount 2, items made at counts 0, 2 and 4 stay in
            // place, while those at 1, 3 and 5 drop by half of height plus spacing, e.g.
            // (200+20)/2 = 110.
            if ((_items.Count % grid.constraintCount) > 0)
            {
                item.Container.anchoredPosition -= new Vector2(0, (item.Container.sizeDelta.y + grid.spacing.y) / 2f);
            }
        }

        protected virtual void SetItemToVerticalGroup(VerticalLayoutGroup layoutGroup, UIImageItem item)
        {
            // Makes a zigzag: an even count moves the item left by a third of its width and an odd
            // count moves it right, so width 300 gives -100 and then +100.
            float dir = _items.Count % 2 == 0 ? 1 : -1;
            item.Container.anchoredPosition -= new Vector2(item.GetComponent<RectTransform>().rect.width / 3 * dir, 0);
        }

        protected virtual UIImageItem CreateItem(KeyValuePair<string, ImageModel> item, bool first)
        {
            var itemImg = CreateItem(item);
            // Needs at least one ScrollRectEnsureVisible, and the last one's transform is handed
            // to the item.
            itemImg.ImageListRectTransform = _scrollRectEnsureVisible.Last().mScrollTransform;
            // After the first build, new items are placed at the position the occlusion helper
            // reports.
            if (_scrollViewOcclusion != null && !first)
            {
                itemImg.GetComponent<RectTransform>().anchoredPosition = _scrollViewOcclusion.GetPosition();
            }
            return itemImg;
        }

        protected virtual void OnImageItemSelect(OnUIImageItemSelectSignal signal)
        {
            OnImageItemSelect(signal.ImageItem, signal.Texture, signal.Finished);
        }

        protected virtual void OnImageItemSelect(UIImageItem target, Func<Texture> texture, bool finished)
        {
            // Every list receives the same signal, but only the list whose type matches and that
            // owns the item reacts.
            if (target.GetListType == _listType && _items.ContainsValue(target))
            {
                _previewActive = true;
                if (_scrollRectEnsureVisible.Any())
                {
                    _whiteBackgroundTweener.Activate(target.Container.parent, target.Container);
                    foreach (ScrollRectEnsureVisible scrollRectEnsureVisible in _scrollRectEnsureVisible)
                    {
                        scrollRectEnsureVisible.CenterOnItem(target.GetComponent<RectTransform>());
                    }
                }
                // Finished images open the sharing menu as complete and others as already started.
                // The texture getter is passed along without being called.
                _signalBus.Fire(new ShowSharingMenuWithImageSignal(finished ? GameEnums.SharingMenuStatus.CompleteImage : GameEnums.SharingMenuStatus.AlreadyStarted, texture));
            }
        }

        protected virtual void OnSharingZoomin()
        {
            // Without a preview, the whole list fades out through the tweener; with a preview, the
            // white background handles the zoom instead.
            if (_canvasGroupTweener != null && _previewActive == false)
            {
                _canvasGroupTweener.Play(true);
            }
        }

        protected virtual void OnSharingZoomout()
        {
            if (_previewActive)
            {
                // Undoes the selection: the background is turned off and every scroll rect is
                // returned to its reset position.
                if (_scrollRectEnsureVisible.Any())
                {
                    _whiteBackgroundTweener.Deactivate();
                    foreach (ScrollRectEnsureVisible scrollRectEnsureVisible in _scrollRectEnsureVisible)
                    {
                        scrollRectEnsureVisible.ResetPosition();
                    }
                }
            }
            else if (_canvasGroupTweener != null)
            {
                _canvasGroupTweener.Play(false);
            }
        }

        protected virtual void OnSharingZoominFinished()
        {
        }

        protected virtual void OnSharingZoomoutFinished()
        {
            // _previewActive is cleared only here, so zoom-out handling stays in preview mode
            // until this signal arrives.
            if (_previewActive)
            {
                _whiteBackgroundTweener.Reset();
                _previewActive = false;
            }
        }

        protected virtual void OnImageEnable(OnUIImageEnableSignal signal)
        {
            // Loads the next page when the enabled item is third from the last one loaded. With 10
            // items, the key at index 7 gives 8 == 8.
            if (_items.ContainsKey(signal.ImageId) && gameObject.activeInHierarchy && _keys.IndexOf(signal.ImageId) + 1 == _items.Count - 2)
            {
                AddItemsAmount(_countItemsPerPage, null);
            }
        }

        protected void AddItemsAmount(int amount, Action callback)
        {
            // The next keys start at the number of built items: with 10 built and amount 6, it
            // takes keys 10 to 15, or fewer near the end of the list.
            _coroutineManager.StartCoroutine(CreateAdvItems(_keys.Skip(_items.Count).Take(amount).ToList(), callback));
        }

        protected virtual IEnumerator CreateAdvItems(List<string> keys, Action callback = null)
        {
            // Waits one frame before building, and runs on the shared coroutine manager rather
            // than on this object.
            yield return null;
            // An empty page still reaches the callback.
            if (keys.Count > 0)
            {
                var items = keys.ToDictionary(i => i, i => _runtimeGameConfig.Images.GetImage(i));
                if (items.Count > 0)
                {
                    CreateItems(items);
                }
            }
            callback.SafeInvoke();
        }
    }
}
