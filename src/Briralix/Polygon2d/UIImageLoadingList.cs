/*
 * Base class for lists that create one item component per keyed model under _content. Initialize
 * destroys the current items, resets the occlusion helper, builds the given models, and reports
 * through the callback whether any items exist or are waiting. Models handed over while the object
 * is inactive are stored in _newItems and built on the next OnEnable. _firstInititalize marks the
 * first build, and UpdateOcclusionView clears it after reinitialising the occlusion helper once.
 */
using System;
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using UnityEngine.UI.Extensions;
using JetBrains.Annotations;

namespace Briralix.Polygon2d
{
    public class UIImageLoadingList<T, U> : MonoBehaviour where T : UIImageLoadingItem<U>
    {
        [SerializeField] protected RectTransform _content;
        [SerializeField] protected UI_ScrollRectOcclusion _scrollViewOcclusion;
        [SerializeField] protected string _listType;
        [SerializeField] protected T _baseItem;

        /// <summary>
        /// _items holds the built item for each key, and _newItems holds models waiting for the
        /// object to become active.
        /// </summary>
        protected readonly Dictionary<string, T> _items = new Dictionary<string, T>();
        protected readonly Dictionary<string, U> _newItems = new Dictionary<string, U>();
        protected bool _firstInititalize = true;

        /// <summary>
        /// This static belongs to each closed generic type, so the first instance of that type to
        /// run Awake supplies the SignalBus for all lists of that type.
        /// </summary>
        private static UIImageLoadingList<T, U> _instance;

        [Inject] private readonly SignalBus signalBus;

        protected static SignalBus _signalBus
        {
            get { return _instance.signalBus; }
        }

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        public virtual void Initialize(string listType, Dictionary<string, U> items, [NotNull] Action<bool> callback)
        {
            _listType = listType;
            // Existing item objects are destroyed before rebuilding, while pending _newItems are
            // kept.
            if (_items != null && _items.Count > 0)
            {
                foreach (KeyValuePair<string, T> item in _items)
                {
                    Destroy(item.Value.gameObject);
                }
                _items.Clear();
            }

            if (_scrollViewOcclusion != null)
            {
                _scrollViewOcclusion.ClearItems();
                _scrollViewOcclusion.SetStatusGridComponents(true);
            }

            if (items != null && items.Count > 0)
            {
                CreateItems(items);
            }

            // Returns true when anything is built or still pending, so a hidden list with deferred
            // models reports success.
            callback.Invoke(_items.Count > 0 || _newItems.Count > 0);
        }

        protected virtual void UpdateOcclusionView()
        {
            if (_scrollViewOcclusion != null)
            {
                // Only the first pass reinitialises occlusion, and only if items exist; later
                // passes just resize the content. Without an occlusion helper, the flag stays
                // true.
                if (_firstInititalize)
                {
                    _firstInititalize = false;
                    if (_items.Count > 0)
                    {
                        _scrollViewOcclusion.ReInit();
                    }
                }
                _scrollViewOcclusion.UpdateContentSize();
            }
        }

        protected virtual void CreateItems(Dictionary<string, U> items)
        {
            if (gameObject.activeInHierarchy)
            {
                foreach (KeyValuePair<string, U> item in items)
                {
                    T itemImg = CreateItem(item);
                    if (itemImg != null)
                    {
                        // Dictionary.Add throws on a duplicate key, which the UIImageList override
                        // checks for first.
                        _items.Add(item.Key, itemImg);
                    }

                    if (_firstInititalize)
                    {
                        itemImg.gameObject.SetActive(true);
                    }
                }

                if (_firstInititalize)
                {
                    // Signals the first build once per batch, using this list's type.
                    _signalBus.Fire(new OnUIImageListEndDragSignal(this._listType));
                }

                UpdateOcclusionView();
            }
            else
            {
                foreach (KeyValuePair<string, U> item in items)
                {
                    if (!_newItems.ContainsKey(item.Key))
                    {
                        _newItems.Add(item.Key, item.Value);
                    }
                }
            }
        }

        protected virtual T CreateItem(KeyValuePair<string, U> item)
        {
            T itemImg = Instantiate(_baseItem, _content);
            itemImg.SetItem(_listType, item);
            return itemImg;
        }

        protected virtual void OnEnable()
        {
            if (_newItems.Count > 0)
            {
                CreateItems(_newItems);
                // Cleared after building; since the object is active now, CreateItems builds them
                // instead of storing them again.
                _newItems.Clear();
            }
        }
    }
}
