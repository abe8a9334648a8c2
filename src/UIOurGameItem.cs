/*
 * Menu entry for one promoted game. It loads the preview image once and opens the game's Android
 * store link on tap.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOurGameItem : UIImageLoadingItem<OurGamesModel.OurGameModel>
{
    [SerializeField]
    protected Button _button;

    protected override void Awake()
    {
        base.Awake();
        // The click listener is added only when this item is not the one stored in _instance.
        if (_instance != this)
        {
            _button.onClick.AddListener(OnClick);
        }
    }

    protected virtual void OnClick()
    {
        // Items without Links ignore taps. The link itself goes through
        // UIOurGamesList.OpenStoreLink, which first checks the connection.
        if (_imageItem.Value.Links != null)
        {
            AnalyticsManager.LogOurAppTapped(_imageItem.Value.Name);
            UIOurGamesList.OpenStoreLink(_imageItem.Value.Links.Android);
        }
    }

    protected override void LoadImage()
    {
        // _loadingTexture blocks a second request while one is already in flight. No request is
        // made when the image name is empty or a texture is already shown.
        if (!_loadingTexture)
        {
            if (!string.IsNullOrEmpty(_imageItem.Value.Image) && _image.texture == null)
            {
                if (textureBytes == null || textureBytes.Length == 0)
                {
                    _loadingTexture = true;
                    _fileManager.LoadCollectionPreviewTexture(_imageItem.Value.Image, GameEnums.ImageListMode.OurGames, _imageItem.Value.Image, (result) =>
                    {
                        _loadingTexture = false;
                        textureBytes = result;
                    }, SetImage);
                }
                else if (!_draging)
                {
                    OnUIImageListEndDrag(_listType);
                }
            }
        }
    }

    protected override void SetImage(byte[] bytes)
    {
        // Decodes the bytes with the apps-specific format and size from the game config.
        SetImage(ref bytes, _gameConfig.AppsImageFormat, _gameConfig.AppsImageSize);            
    }

    protected override string GetTextureId()
    {
        // The image name doubles as the texture id.
        return _imageItem.Value.Image;
    }
}
