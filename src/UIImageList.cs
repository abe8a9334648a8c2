/*
 * Shows a paged, lazily grown list of images and drives the preview and sharing zoom around a
 * selected item. Initialize(listType, keys) subscribes to the item and sharing signals, filters
 * the keys against the image store and hands the first page to the base list. As items become
 * enabled, OnImageEnable loads the next page through CreateAdvItems into CreateItems, which queues
 * models while the list is inactive. Selecting an item sets _previewActive, centers the scroll
 * views and opens the sharing menu. The zoom handlers then either restore the preview or fade the
 * whole list, depending on that flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Zenject;

using UnityEngine;
using UnityEngine.UI;

public class UIImageList : UIImageLoadingList<UIImageItem, ImageModel>, IInitializable
{
    #region Inspector properties and methods

    [SerializeField]
    protected ScrollRectEnsureVisible[] _scrollRectEnsureVisible;
    [SerializeField]
    private int _countItemsPerPage = 1;
    [SerializeField]
    private GridLayoutGroup _grid;
    [SerializeField]
    private UICanvasAlphaTween _canvasGroupTweener;

    #endregion //Inspector properties and methods

    #region Injection

    [Inject]
    private readonly RuntimeGameConfig runtimeGameConfig;
    [Inject]
    private readonly UIWhiteBackgroundImage whiteBackgroundTweener;

    #endregion //Injection

    #region Private properties and methods

    /// <summary>
    /// Set by the first list to wake. The static accessors below read the injected services from
    /// that instance, so they throw until some list has run Awake.
    /// </summary>
    private static UIImageList _instance;

    protected static RuntimeGameConfig _runtimeGameConfig => _instance.runtimeGameConfig;
    protected static UIWhiteBackgroundImage _whiteBackgroundTweener => _instance.whiteBackgroundTweener;

    protected List<string> _keys;
    /// <summary>
    /// True from an item selection until the zoom-out finishes; it switches the zoom handlers
    /// between preview mode and fading the whole list.
    /// </summary>
    protected bool _previewActive;

    #endregion //Private properties and methods

    #region Monobehaviour

    protected override void Awake()
    {
        base.Awake();

        if (_instance == null)
            _instance = this;
    }

    #endregion //Monobehaviour

    #region IInitializable implementation

    public virtual void Initialize()
    {
        _signalBus.Subscribe<OnUIImageEnableSignal>(OnImageEnable);
        _signalBus.Subscribe<OnUIImageItemSelectSignal>(OnImageItemSelect);
        _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
        _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
        _signalBus.Subscribe<OnSharingZoominFinishedSignal>(OnSharingZoominFinished);
        _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);
    }
    /// <summary>
    /// Keys missing from the image store are dropped. Only the first _countItemsPerPage go to the
    /// base list now; OnImageEnable loads the rest later. With no keys, the callback only reports
    /// whether items already exist.
    /// </summary>
    public virtual void Initialize(string listType, List<string> keys, System.Action<bool> callback = null)
    {
        Initialize();

        if (keys != null && keys.Any())
        {
            _keys = keys.ToList();
            _keys = _keys.Where(i => _runtimeGameConfig.Images.Images.ContainsKey(i)).ToList();
            var items = _keys.Take(_countItemsPerPage).ToDictionary(i => i, i => _runtimeGameConfig.Images.GetImage(i));

            base.Initialize(listType, items, callback);
        }
        else
            AdvancedMethods.SafeInvoke(callback, _items.Count > 0 || _newItems.Count > 0);
    }

    #endregion //IInitializable implementation

    #region Public properties and methods

    protected override void CreateItems(Dictionary<string, ImageModel> items)
    {
        if (gameObject.activeInHierarchy)
        {
            foreach (var item in items)
            {
                if (item.Value != null)
                {
                    UIImageItem imageItem = CreateItem(item, _firstInititalize);
                    if (imageItem != null)
                    {
                        // Staggers the grid. The check runs before the item is added, so with a
                        // constraint count of 2 every second item moves down half a cell; a
                        // 200-high cell with 20 spacing moves 110 units.
                        if (_grid != null && _items.Count % _grid.constraintCount > 0)
                        {
                            var rt = imageItem.Container;
                            rt.anchoredPosition -= new Vector2(0, (imageItem.Container.sizeDelta.y + _grid.spacing.y) / 2f);
                        }

                        if (!_items.ContainsKey(item.Key))
                            _items.Add(item.Key, imageItem);

                        if (_firstInititalize)
                            imageItem.gameObject.SetActive(true);

                        if(_scrollViewOcclusion != null)
                            _scrollViewOcclusion.AddItem(imageItem.GetComponent<RectTransform>(), false);
                    }
                }

                // On a first fill this signal fires once per entry, inside the loop.
                if(_firstInititalize)
                    _signalBus.Fire(new OnUIImageListEndDragSignal(_listType));
            }

            UpdateOcclusionView();
        }
        else
        {
            // While the list is inactive, models are only queued in _newItems.
            foreach (var item in items)
            {
                if (!_newItems.ContainsKey(item.Key))
                    _newItems.Add(item.Key, item.Value);
            }
        }
    }
    #endregion //Public properties and methods

    #region Private properties and methods

    protected virtual UIImageItem CreateItem(KeyValuePair<string, ImageModel> item, bool first)
    {
        var imageItem = CreateItem(item);
        // Last() throws on an empty array, so at least one ScrollRectEnsureVisible must be
        // assigned.
        imageItem.ImageListRectTransform = _scrollRectEnsureVisible.Last().mScrollTransform;

        // Items added after the first fill take their position from the occlusion helper rather
        // than the layout.
        if(_scrollViewOcclusion != null && !first)
            imageItem.GetComponent<RectTransform>().anchoredPosition = _scrollViewOcclusion.GetPosition();

        return imageItem;
    }
    protected virtual void OnImageItemSelect(OnUIImageItemSelectSignal signal)
    {
        OnImageItemSelect(signal.ImageItem, signal.Texture, signal.Finished);
    }
    protected virtual void OnImageItemSelect(UIImageItem target, Texture texture, bool finished)
    {
        // Ignores selections that belong to other lists on the same signal bus.
        if (target.GetListType == _listType && _items.ContainsValue(target))
        {
            _previewActive = true;

            if (_scrollRectEnsureVisible.Any())
            {
                _whiteBackgroundTweener.Activate(target.transform, target.Container);

                foreach (var item in _scrollRectEnsureVisible)
                    item.CenterOnItem(target.GetComponent<RectTransform>());
            }

            // The texture is cast with as, so anything that is not a Texture2D arrives as null.
            _signalBus.Fire(new ShowSharingMenuWithImageSignal(finished 
                ? UISharingMenu.Status.CompleteImage 
                : UISharingMenu.Status.AlreadyStarted, 
                texture as Texture2D));
        }
    }
    protected virtual void OnSharingZoomin()
    {
        // Fades the whole list only when the zoom did not start from a selected item.
        if (_canvasGroupTweener != null && !_previewActive)
            _canvasGroupTweener.Play(true);
    }
    protected virtual void OnSharingZoomout()
    {
        if (_previewActive)
        {
            if (_scrollRectEnsureVisible.Any())
            {
                _whiteBackgroundTweener.Deactivate();

                foreach (var item in _scrollRectEnsureVisible)
                    item.ResetPosition();
            }
        }
        else if (_canvasGroupTweener != null)
            _canvasGroupTweener.Play(false);
    }
    protected virtual void OnSharingZoominFinished()
    {
    }
    protected virtual void OnSharingZoomoutFinished()
    {
        if (_previewActive)
        {
            _whiteBackgroundTweener.Reset();
            _previewActive = false;
        }
    }
    protected virtual void OnImageEnable(OnUIImageEnableSignal signal)
    {
        if (_items.ContainsKey(signal.ImageId) && gameObject.activeInHierarchy)
        {
            // The +1 makes this a 1-based position. With 10 items loaded, the key at index 7 gives
            // 8 = 10 - 2, which loads keys 10 to 19 for a page size of 10. Skip(_items.Count)
            // assumes the loaded items are the leading keys, in order.
            int index = _keys.IndexOf(signal.ImageId) + 1;
            if (index == _items.Count - 2)
            {
                var keys = _keys.Skip(_items.Count).Take(_countItemsPerPage).ToList();
                StartCoroutine(CreateAdvItems(keys));
            }
        }
    }
    protected virtual IEnumerator CreateAdvItems(List<string> keys)
    {
        // Defers creation by one frame, out of the enable signal's call.
        yield return null;

        if (keys.Count > 0)
        {
            var items = keys.ToDictionary(i => i, i => _runtimeGameConfig.Images.GetImage(i));
            if (items.Count > 0)
                CreateItems(items);
        }
    }
#endregion //Private properties and methods
}
