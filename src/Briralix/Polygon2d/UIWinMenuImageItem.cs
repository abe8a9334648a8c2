/*
 * Win-menu image item that reuses its slot across images and loads a texture only when none is
 * held. It tags viewer launches as a "choice" in analytics.
 */
namespace Briralix.Polygon2d
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class UIWinMenuImageItem : UIImageItem
    {
        public override void SetItem(string listType, KeyValuePair<string, ImageModel> imageItem)
        {
            // A reused item given another image drops the old texture, so the new one loads below.
            if (_image != null && _image.texture != null && _imageItem.Key != imageItem.Key)
            {
                UnloadTexture();
            }
            base.SetItem(listType, imageItem);
            // The item is shown before the texture load starts.
            gameObject.SetActive(true);
            // Loads the texture only when none is set.
            if(_image == null || _image.texture == null)
            {
                StartLoadingTexture();
            }
        }

        protected override void OpenPaidBannerForStartColoringImage()
        {
            // A successful premium unlock opens the viewer without ads; dismissing the banner does
            // nothing.
            _premiumImageBanner.OpenBanner(_imageItem.Key, _imageItem.Value, false, () =>
            {
                LoadViewer(false);
            },()=> { });
        }

        protected override void LoadViewer(bool ads)
        {
            // Both LoadViewer overloads log the next-image event before passing control to the
            // base class.
            AnalyticsManager.LogNextImageOpened(_imageItem.Key, "choice");
            base.LoadViewer(ads);
        }
        protected override void LoadViewer(bool ads, RawImage image, Vector2 sizeDelta, Vector2 position)
        {
            AnalyticsManager.LogNextImageOpened(_imageItem.Key, "choice");
            base.LoadViewer(ads, image, sizeDelta, position);
        }
    }
}
