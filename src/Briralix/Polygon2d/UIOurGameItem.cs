/*
 * Tile for another game that loads its preview image once through the file manager and opens the
 * game's Android store link when clicked. A load starts only when the item has an image path, no
 * texture and no cached bytes. The first callback stores the bytes and clears the loading flag,
 * and SetImage applies them with the app image format and size taken from config.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class UIOurGameItem : UIImageLoadingItem<OurGamesModel.OurGameModel>
    {
        private static UIOurGameItem _instance;
        
        [SerializeField] protected Button _button;

        protected override void Awake()
        {
            base.Awake();
            
            // The first item to run Awake becomes the static instance and gets no click listener;
            // every later item wires its button to OnClick.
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
            // A click on an item without links does nothing.
            if (_imageItem.Value.Links != null)
            {
                AnalyticsManager.LogOurAppTapped(_imageItem.Value.Name);
                UIOurGamesList.OpenStoreLink(_imageItem.Value.Links.Android);
            }
        }
        
        protected override void LoadImage()
        {
            if (!_loadingTexture)
            {
                if (!string.IsNullOrEmpty(_imageItem.Value.Image) && _image.texture == null)
                {
                    if (textureBytes == null || textureBytes.Length == 0)
                    {
                        _loadingTexture = true;

                        _fileManager.LoadCollectionPreviewTexture(_imageItem.Value.Image, GameEnums.ImageListMode.OurGames, _imageItem.Value.Image,
                            result =>
                            {
                                _loadingTexture = false;
                                textureBytes = result;
                            },
                            SetImage);
                    }
                    else if (!_draging)
                    {
                        // With bytes already cached and no drag in progress, the base end-drag
                        // handler runs for this list type instead of starting a new load.
                        OnUIImageListEndDrag(_listType);
                    }
                }
            }
        }

        protected override void SetImage(ref byte[] bytes)
        {
            SetImage(ref bytes, _gameConfig.AppsImageFormat, _gameConfig.AppsImageSize);
        }

        protected override string GetTextureId()
        {
            return _imageItem.Value.Image;
        }
    }
}
