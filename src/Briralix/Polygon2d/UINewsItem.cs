/*
 * Builds on the generic image-loading list item for news entries. Awake wires the tap handler.
 * LoadImage fetches the picture's bytes through the file manager when needed, and SetImage turns
 * them into a texture using the news format and size from the game config. The item key is the
 * news id sent to analytics, and the value carries the picture name and the link.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// A news card: shows the news picture from the news bundle folder and opens the news link when
    /// tapped. The first instance is the list's template and gets no click handler.
    /// </summary>
    public class UINewsItem : UIImageLoadingItem<NewsModel.NewsItemModel>
    {
        /// <summary>
        /// Set by the first item to run Awake while it is null; Unity also counts a destroyed
        /// object as null. That item gets no click listener.
        /// </summary>
        private static UINewsItem _instance;

        [SerializeField] protected Button _button;

        protected override void Awake()
        {
            base.Awake();

            if (_instance == null)
            {
                _instance = this;
            }

            if (_instance != this)
            {
                _button.onClick.AddListener(OnClick);
            }
        }

        protected virtual void OnClick()
        {
            // An entry with a null or empty link does nothing on tap and logs no analytics.
            if (!string.IsNullOrEmpty(_imageItem.Value.Link))
            {
                AnalyticsManager.LogNewsTapped(_imageItem.Key);
                InternetManager.OpenURL(_imageItem.Value.Link);
            }
        }

        protected override void LoadImage()
        {
            // Starts only when no load is running, the entry names a picture and the raw image has
            // no texture yet.
            if (!_loadingTexture && !string.IsNullOrEmpty(_imageItem.Value.Image) && _image.texture == null)
            {
                // With no cached bytes, the picture is fetched. Otherwise the cached bytes are
                // reused through the base end-of-drag handler, which is skipped while a drag is in
                // progress.
                if (textureBytes == null || textureBytes.Length == 0)
                {
                    _loadingTexture = true;
                    // The picture name is passed both as the file to load and as its id, the same
                    // value GetTextureId returns. The first callback stores the bytes and clears
                    // the loading flag, and SetImage is handed over as the second.
                    _fileManager.LoadCollectionPreviewTexture(_imageItem.Value.Image, GameEnums.ImageListMode.News, _imageItem.Value.Image,
                        result =>
                        {
                            _loadingTexture = false;
                            textureBytes = result;
                        },
                        SetImage);
                }
                else if (!_draging)
                {
                    OnUIImageListEndDrag(_listType);
                }
            }
        }

        protected override void SetImage(ref byte[] bytes)
        {
            SetImage(ref bytes, _gameConfig.NewsImageFormat, _gameConfig.NewsImageSize);
        }

        protected override string GetTextureId()
        {
            return _imageItem.Value.Image;
        }
    }
}
