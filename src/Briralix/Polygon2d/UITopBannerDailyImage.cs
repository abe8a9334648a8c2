/*
 * Banner variant that previews a daily image in place and, on click, either selects the image
 * while it is not yet completed or switches the main menu to the Daily tab.
 */
using Briralix.Polygon2d;
using System.Linq;
using UnityEngine;

public class UITopBannerDailyImage : Briralix.Polygon2d.UITopBannerDailyImage
{

}

namespace Briralix.Polygon2d
{
    public class UITopBannerDailyImage : UITopBanner
    {
        [SerializeField]
        private UIImageItem _imageItem;

        protected override void SetItem(TopBannersModel.TopBannerModel bannerItem)
        {
            base.SetItem(bannerItem);
            if (_imageItem != null)
            {
                // A missing key yields the default pair, whose null Value skips the preview.
                var image = _runtimeGameConfig.Images.Images.FirstOrDefault(i => i.Key == bannerItem.LinkTo);
                if (image.Value != null)
                {
                    _imageItem.SetItem("top_banner", image);
                    _imageItem.OnEnableAction();
                }
            }
        }

        protected override void OpenImage()
        {
            if (_imageItem == null)
            {
                base.OpenImage();
                return;
            }

            // With an image item present, an image that is not yet completed is selected; a
            // completed one fires a signal that opens the Daily tab instead.
            if (!_runtimeGameConfig.IsImageCompleted(_imageItem.GetItemId))
            {
                _imageItem.SelectImage(true);
                return;
            }

            _signalBus.Fire(new OpenMainTabPageSignal(GameEnums.MainMenuTabs.Daily));
        }
    }
}
