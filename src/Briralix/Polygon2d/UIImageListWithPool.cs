/*
 * Lists images through one or more pooled scroll views and links item selection to the sharing
 * preview. Initialize turns image keys into pool items, builds the first page at once and queues
 * the rest. OnEnable then hands that queue to a coroutine that adds it a frame later, so a list
 * initialized while inactive fills in once it is shown. Items are dealt round-robin across the
 * views and recorded by key. The signal handlers share _previewActive to choose between showing
 * the selected item in place and fading the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIImageListWithPool : MonoBehaviour, IInitializable
    {
        [Inject] private readonly RuntimeGameConfig runtimeGameConfig;
        [Inject] private readonly GameConfig gameConfig;
        [Inject] private readonly UIWhiteBackgroundImage whiteBackgroundTweener;
        [Inject] private readonly CoroutineManager coroutineManager;
        [Inject] private readonly SignalBus signalBus;

        /// <summary>
        /// Set by the first instance to run Awake; the static dependency properties below read
        /// their injected services from it, whichever instance asks.
        /// </summary>
        private static UIImageListWithPool _instance;

        [SerializeField] protected ScrollRectEnsureVisible[] _scrollRectEnsureVisible;
        [SerializeField] protected int _countItemsPerPage = 1;
        [SerializeField] protected ScrollViewWithPool _scrollViewPool;
        [SerializeField] protected ScrollViewWithPool[] _scrollViewsPool;
        [SerializeField] protected UICanvasAlphaTween _canvasGroupTweener;
        [SerializeField] protected UnityEngine.UI.LayoutElement _layoutElement;

        protected static RuntimeGameConfig _runtimeGameConfig
        {
            get { return _instance.runtimeGameConfig; }
        }

        protected static GameConfig _gameConfig
        {
            get { return _instance.gameConfig; }
        }

        protected static UIWhiteBackgroundImage _whiteBackgroundTweener
        {
            get { return _instance.whiteBackgroundTweener; }
        }

        protected static SignalBus _signalBus
        {
            get { return _instance.signalBus; }
        }

        protected static CoroutineManager _coroutineManager
        {
            get { return _instance.coroutineManager; }
        }

        /// <summary>
        /// Falls back to a one-element array holding the single serialized view, or to an empty
        /// array when neither is set, and caches the result in the field.
        /// </summary>
        protected ScrollViewWithPool[] GetScrollViewsWithPool
        {
            get
            {
                if (_scrollViewsPool == null || _scrollViewsPool.Length == 0)
                {
                    if (_scrollViewPool != null)
                    {
                        _scrollViewsPool = new[] {_scrollViewPool};
                    }
                    else
                    {
                        _scrollViewsPool = new ScrollViewWithPool[0];
                    }
                }

                return _scrollViewsPool;
            }
        }

        /// <summary>
        /// True from the moment one of this list's items is selected until the zoom-out finishes.
        /// </summary>
        protected bool _previewActive;

        /// <summary>
        /// Every item built by the last non-empty dictionary Initialize, including items not yet
        /// created.
        /// </summary>
        protected List<ImagePoolItem> _keys = new List<ImagePoolItem>();

        [SerializeField] protected string _listType;
        /// <summary>
        /// Items actually handed to a scroll view, keyed by image key; the count of this dictionary
        /// also picks the next view.
        /// </summary>
        protected readonly Dictionary<string, ImagePoolItem> _items = new Dictionary<string, ImagePoolItem>();
        protected readonly List<ImagePoolItem> _newItems = new List<ImagePoolItem>();
        /// <summary>
        /// Keeps signal subscriptions to one per instance across repeated Initialize calls.
        /// </summary>
        protected bool _initializeSignals;

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        protected virtual void ClearItems()
        {
            foreach (ScrollViewWithPool item in GetScrollViewsWithPool)
            {
                item.ClearItems();
                item.SetStatusGridComponents(true);
            }

            _items.Clear();
            _newItems.Clear();
        }

        public virtual void Initialize()
        {
            ClearItems();

            if (!_initializeSignals)
            {
                _initializeSignals = true;

                _signalBus.Subscribe<OnUIImageItemSelectSignal>(OnImageItemSelect);
                _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
                _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
                _signalBus.Subscribe<OnSharingZoominFinishedSignal>(OnSharingZoominFinished);
                _signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);
            }
        }

        public virtual void Initialize(string listType, Dictionary<string, ImageModel> items, [NotNull] Action<bool> callback)
        {
            Initialize();
      
            _listType = listType;

            if (items != null && items.Any())
            {
                _keys = items.Select(i => new ImagePoolItem()
                {
                    Item = i,
                    ListType = listType
                }).ToList();
                
                _newItems.Clear();

                if (gameObject.activeInHierarchy)
                {
                    // The list overload clears _items and _newItems and calls the callback, so the
                    // remainder is queued only after it returns; with a page size of 10 and 25
                    // items, 10 are created now and 15 are queued.
                    Initialize(listType, _keys.Take(_countItemsPerPage).ToList(), callback);
                    _newItems.AddRange(_keys.Skip(_countItemsPerPage));
                    
                    // Starts creating the queued items right away; returning here limits the
                    // callback to the single call made above.
                    OnEnable();
                    return;
                }
                else
                {
                    // While the object is inactive nothing is created; Unity calls OnEnable once
                    // it becomes active, and that starts the creation.
                    _newItems.AddRange(_keys);
                }
            }
            
            // Reports true when anything was created or queued; null or empty input reaches this
            // line with both collections cleared, which gives false.
            callback(_items.Count > 0 || _newItems.Count > 0);
        }

        public virtual void Initialize(string listType, List<string> keys, [NotNull] Action<bool> callback)
        {
            Initialize();
            
            if (keys != null && keys.Any())
            {
                // Keys unknown to the runtime image config are dropped; if all of them are
                // dropped, the dictionary overload gets an empty set and reports false.
                keys = keys.Where(i => _runtimeGameConfig.Images.Images.ContainsKey(i)).ToList();
                var items = keys.ToDictionary(i => i, i => _runtimeGameConfig.Images.GetImage(i));
                Initialize(listType, items, callback);
            }
            else
            {
                callback(false);
            }
        }

        public virtual void Initialize(string listType, List<ImagePoolItem> items, [NotNull] Action<bool> callback)
        {
            ClearItems();
            
            if (items != null && items.Count > 0)
            {
                CreateItems(items, true);
            }
            
            callback(_items.Count > 0 || _newItems.Count > 0);
        }

        protected virtual void CreateItems(IEnumerable<ImagePoolItem> items, bool first = false)
        {
            foreach (var item in items)
            {
                if (item != null)
                {
                    if (!string.IsNullOrEmpty(item.Item.Key))
                    {
                        // Round-robin over the views: with two views, items go to view 0, then 1,
                        // then 0. A repeated key is added to its view but not recorded, so it does
                        // not advance the count.
                        GetScrollViewsWithPool[_items.Count % GetScrollViewsWithPool.Length].AddItem(item, !first);
                        if (!_items.ContainsKey(item.Item.Key))
                        {
                            _items.Add(item.Item.Key, item);
                        }
                    }
                }
            }

            // Each view recalculates its content size once per batch.
            foreach (var scrollViewPool in _scrollViewsPool)
            {
                scrollViewPool.UpdateContentSize();
            }
        }

        protected virtual void OnImageItemSelect(OnUIImageItemSelectSignal signal)
        {
            OnImageItemSelect(signal.ImageItem, signal.Texture, signal.Finished);
        }

        protected virtual void OnImageItemSelect(UIImageItem target, Func<Texture> texture, bool finished)
        {
            // Every list receives the selection signal, so only the list that owns the item's type
            // and id reacts to it.
            if (target.GetListType == _listType && _items.ContainsKey(target.GetItemId))
            {
                _previewActive = true;
                
                if (_scrollRectEnsureVisible.Any())
                {
                    _whiteBackgroundTweener.Activate(target.Container.parent, target.Container);

                    foreach (var scrollRect in _scrollRectEnsureVisible)
                    {
                        scrollRect.CenterOnItem(target.GetComponent<RectTransform>());
                    }
                }
                
                // Finished images open the sharing menu as complete and others as already started;
                // the texture is passed on as a delegate and is not read here.
                _signalBus.Fire(new ShowSharingMenuWithImageSignal(
                    finished? GameEnums.SharingMenuStatus.CompleteImage : GameEnums.SharingMenuStatus.AlreadyStarted, texture));
            }
        }

        protected virtual void OnSharingZoomin()
        {
            // A zoom that this list did not start fades the list's canvas group instead.
            if (_canvasGroupTweener != null && !_previewActive)
            {
                _canvasGroupTweener.Play();
            }
        }

        protected virtual void OnSharingZoomout()
        {
            if (_previewActive)
            {
                if (_scrollRectEnsureVisible.Any())
                {
                    _whiteBackgroundTweener.Deactivate();

                    foreach (var scrollRect in _scrollRectEnsureVisible)
                    {
                        scrollRect.ResetPosition();
                    }
                }
            }
            else
            {
                if (_canvasGroupTweener != null)
                {
                    // For a zoom that this list did not start, runs the canvas tween with false,
                    // which pairs with the Play call in OnSharingZoomin.
                    _canvasGroupTweener.Play(false);
                }
            }
        }

        protected virtual void OnSharingZoominFinished()
        {
        }

        protected virtual void OnSharingZoomoutFinished()
        {
            if (_previewActive)
            {
                _whiteBackgroundTweener.Reset();

                // The flag is cleared only here, after the zoom-out animation, so OnSharingZoomout
                // still treats the preview as active.
                _previewActive = false;
            }
        }
        
        protected virtual System.Collections.IEnumerator CreateAdvItems(List<ImagePoolItem> keys)
        {
            yield return new WaitForEndOfFrame();

            if (keys.Count > 0)
            {
                // With nothing created yet, the first page goes in as a first batch and the views
                // are re-initialized after that frame ends plus one more frame; the rest then
                // follows. Otherwise the views are re-initialized after one frame and all keys are
                // appended.
                if (_items.Count == 0)
                {
                    CreateItems(keys.Take(_countItemsPerPage), true);
                    
                    yield return new WaitForEndOfFrame();
                    yield return null;
                    
                    foreach (var item in GetScrollViewsWithPool)
                    {
                        item.ReInit();
                    }
                    
                    CreateItems(keys.Skip(_countItemsPerPage));
                }
                else
                {
                    yield return null;

                    foreach (var item in GetScrollViewsWithPool)
                    {
                        item.ReInit();
                    }
                    
                    CreateItems(keys);
                }
            }
        }
        
        protected void OnEnable()
        {
            if (_newItems.Count > 0)
            {
                // Copies the queue before clearing it, so the coroutine works on its own list.
                _coroutineManager.StartCoroutine(CreateAdvItems(_newItems.ToList()));
                _newItems.Clear();
            }
        }
    }

    /// <summary>
    /// Signal carrying whether hiding completed items is switched on.
    /// </summary>
    public class HideCompletedToggleSignal
    {
        public readonly bool IsEnable;

        public HideCompletedToggleSignal(bool isEnable)
        {
            IsEnable = isEnable;
        }
    }

    /// <summary>
    /// Non-generic subclass that fixes the pool's item and data types, so serialized fields can
    /// reference it.
    /// </summary>
    public class ScrollViewWithPool : UI_ScrollRectPool<UIImagePoolItem, ImagePoolItem>
    {

    }
}
