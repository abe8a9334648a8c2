using UnityEngine;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Base of the banners built from a TopBannersModel entry: Initialize stores the entry, then
    /// the banner sets itself up from it in OnInitialize.
    /// </summary>
    public abstract class IBannerBase : MonoBehaviour
    {
        protected TopBannersModel.TopBannerModel _bannerItem;

        public void Initialize(TopBannersModel.TopBannerModel bannerItem)
        {
            _bannerItem = bannerItem;
            OnInitialize();
        }

        protected abstract void OnInitialize();
    }
}
