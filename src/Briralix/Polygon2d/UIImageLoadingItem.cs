/*
 * Abstract base for list items that show a texture loaded on demand through FileManager. Showing
 * an item starts a loading spinner and GetTextureImage, which either asks the subclass to load or
 * decodes cached bytes. The texture comes back to SetImage(Texture2D), which shows it only if the
 * item is still enabled and otherwise unloads it. Hiding or destroying an item cancels a pending
 * load or unloads its texture. Drag signals for the same list type hold back byte decoding until
 * the drag ends, then restart loading for items that still have no texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public abstract class UIImageLoadingItem<T> : MonoBehaviour
    {
        [SerializeField] protected RawImage _image;
        [SerializeField] protected UILoading _loadingTweeen;

        protected bool _needUnload = true;
        /// <summary>
        /// First instance to wake; the static service accessors read the injected services from it,
        /// so it must be injected before other items use them.
        /// </summary>
        private static UIImageLoadingItem<T> _instance;

        [Inject] private readonly FileManager fileManager;
        [Inject] private readonly GameConfig gameConfig;
        [Inject] private readonly CoroutineManager coroutineManager;
        [Inject] private readonly SignalBus signalBus;

        protected static FileManager _fileManager => _instance.fileManager;
        protected static GameConfig _gameConfig => _instance.gameConfig;
        protected static CoroutineManager _coroutineManager => _instance.coroutineManager;
        protected static SignalBus _signalBus => _instance.signalBus;
        
        protected string _listType;
        
        private KeyValuePair<string, T> imageItem;
        protected KeyValuePair<string, T> _imageItem
        {
            set
            {
                imageItem = value;
                // Names the GameObject after the key and concrete type, so key abc on a
                // UIImagePoolItem gives abc_UIImagePoolItem.
                name = $"{value.Key}_{GetType().Name}";
            }
            get => imageItem;
        }
        
        protected bool _loadingTexture;
        protected bool _draging;
        protected bool _enabled;
        private byte[] _textureBytes;

        protected bool _intializeSignals = false;

        protected byte[] textureBytes
        {
            get => _textureBytes;
            set
            {
                // Null clears the stored bytes. A non-null value is passed to SetImage(ref) only
                // when enabled, not dragging and no texture is shown, and it is not stored.
                if (value == null)
                {
                    _textureBytes = value;
                    return;
                }
                
                if (_enabled && !_draging)
                {
                    if (_image.texture == null)
                    {
                        SetImage(ref value);
                    }
                }
            }
        }

        public string GetItemId => _imageItem.Key;
        public string GetListType => _listType;
        
        protected virtual void Awake()
        {
            // That first instance is turned off and is skipped when items unload textures.
            if (_instance == null)
            {
                _instance = this;
                gameObject.SetActive(false);
            }
        }
        
        public virtual void SetItem(GameEnums.ImageListMode listType, KeyValuePair<string, T> imageItem)
        {
            SetItem(listType.ToString(), imageItem);
        }
        
        public virtual void SetItem(string listType, KeyValuePair<string, T> imageItem)
        {
            _listType = listType;
            _imageItem = imageItem;

            // Subscribes only once per object, however often the item is rebound.
            if (!_intializeSignals)
            {
                _intializeSignals = true;
                _signalBus.Subscribe<OnUIImageListStartDragSignal>(OnUIImageListStartDrag);
                _signalBus.Subscribe<OnUIImageListEndDragSignal>(OnUIImageListEndDrag);
            }
        }

        protected virtual void SetImage(Texture2D texture)
        {
            // A null texture clears the image; a texture that arrives after the item was hidden is
            // released by its id instead of shown.
            if (_image != null && _enabled)
            {
                if (texture != null)
                {
                    _loadingTexture = true;
                    _image.color = Color.white;
                    StopLoadingTween();
                }
                _image.texture = texture;
                textureBytes = null;
            }
            else
            {
                _fileManager.UnloadImageTexture(GetTextureId());
            }
        }
        
        protected virtual void SetImage(ref byte[] bytes, TextureFormat format, Vector2Int size)
        {
            _loadingTexture = true;
            // Decoding goes through the file manager, with SetImage(Texture2D) as the callback.
            _fileManager.LoadTextureFromBytes(GetTextureId(), ref bytes, format, size, SetImage);
        }

        protected virtual void OnUIImageListStartDrag(OnUIImageListStartDragSignal signal)
        {
            OnUIImageListStartDrag(signal.ListType);
        }

        protected virtual void OnUIImageListStartDrag(string listType)
        {
            // Signals for other list types are ignored.
            if (_listType == listType)
            {
                _draging = true;
            }
        }

        protected virtual void OnUIImageListEndDrag(OnUIImageListEndDragSignal signal)
        {
            OnUIImageListEndDrag(signal.ListType);
        }

        protected virtual void OnUIImageListEndDrag(string listType)
        {
            if (_listType == listType)
            {
                _draging = false;

                // Loading that was held back during the drag starts now.
                if (_enabled && _image.texture == null)
                {
                    StartLoadingTexture();
                }
            }
        }

        protected virtual void OnEnable()
        {
            OnEnableAction();
        }
        
        public virtual void OnEnableAction()
        {
            // Public so a pool can run it without OnEnable; _enabled is set even when the object
            // is not active in the hierarchy.
            _enabled = true;
            
            if (!gameObject.activeInHierarchy)
                return;
            
            if (_image.texture == null)
            {
                StartLoadingTexture();
            }
            else
            {
                _image.color = Color.white;
            }
        }

        protected virtual void StartLoadingTexture()
        {
            StartLoadingTween();
            GetTextureImage();
        }

        protected virtual IEnumerator StartLoadingTextureCoroutine()
        {
            yield return null;
            
            GetTextureImage();
        }

        protected virtual void OnDisable()
        {
            OnDisableAction();
        }
        
        protected virtual void OnDisableAction()
        {
            _enabled = false;

            // Only items with _needUnload, other than the first instance, release anything: a
            // pending load is cancelled and a shown texture is unloaded.
            if (_instance != this)
            {
                if (_needUnload)
                {
                    if (_image.texture == null)
                    {
                        StopLoadingTween();
                        if (_loadingTexture)
                            StopLoadingTexture();
                    }
                    else
                    {
                        UnloadTexture();
                    }
                }
            }
        }

        protected virtual void OnDestroy()
        {
            if (_instance != this)
            {
                UnloadTexture(true);
            }
        }

        protected virtual void StartLoadingTween()
        {
            if (!_loadingTweeen.gameObject.activeSelf)
                _loadingTweeen.gameObject.SetActive(true);

            _loadingTweeen.Play();
        }

        protected virtual void StopLoadingTween()
        {
            _loadingTweeen.gameObject.SetActive(false);
            _loadingTweeen.Stop(true);
        }

        protected virtual void GetTextureImage()
        {
            // With no bytes the subclass loads the image; cached bytes are decoded only when no
            // load is already marked as running.
            if (textureBytes == null || textureBytes.Length == 0)
            {
                LoadImage();
            }
            else
            {
                if (!_loadingTexture)
                {
                    _loadingTexture = true;
                    SetImage(ref _textureBytes);
                }
            }
        }

        protected virtual void UnloadTexture(bool force = false)
        {
            if (_needUnload)
            {
                if (_image.texture != null)
                {
                    if (_coroutineManager != null && force == false)
                    {
                        UnloadAndDestroyTexture();
                    }
                    else
                        UnloadAndDestroyTexture();

                }
            }
        }

        protected virtual void StopLoadingTexture()
        {
            _loadingTexture = false;
            // Cancels the pending request for this id by handing back the same callback.
            _fileManager.StopLoadingTexture(GetTextureId(), SetImage);
        }

        protected virtual void UnloadAndDestroyTexture()
        {
            _loadingTexture = false;
            
            if (_image != null && _image.texture != null)
            {
                // With _needUnload the texture is unloaded and the image cleared to transparent;
                // otherwise RemoveImageTexture is called and the image is left showing.
                if (_needUnload)
                {
                    _fileManager.UnloadImageTexture(_image.texture.name);
                    _image.texture = null;
                    _image.color = Color.clear;
                }
                else
                {
                    _fileManager.RemoveImageTexture(_image.texture.name);
                }
            }
        }

        /// <summary>
        /// Subclasses supply the texture id, the byte decoding and the load request.
        /// </summary>
        protected abstract string GetTextureId();
        protected abstract void SetImage(ref byte[] bytes);
        protected abstract void LoadImage();
    }
}
