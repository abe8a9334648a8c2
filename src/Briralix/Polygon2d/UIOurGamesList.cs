/*
 * List of other games that keeps only entries with a non-empty Android link and stores the most
 * recently initialized list in a static field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIOurGamesList : UIImageLoadingList<UIOurGameItem, OurGamesModel.OurGameModel>
    {
        private static UIOurGamesList _instance;

        [Inject] private readonly NativePopupManager _nativePopupManager;

        public override void Initialize(string listType, Dictionary<string, OurGamesModel.OurGameModel> items, Action<bool> callback)
        {
            _instance = this;

            items = items
                .Where(i => i.Value.Links != null && !string.IsNullOrEmpty(i.Value.Links.Android))
                .ToDictionary(i => i.Key, i => i.Value);

            // Needs at least two games with links: three games with one link missing are still
            // shown, while two games with one missing report false.
            if (items.Count > 1)
            {
                base.Initialize(listType, items, callback);
            }
            else
            {
                callback(false);
            }
        }

        public static void OpenStoreLink(string link)
        {
            // Without an internet connection the link is not opened.
            if (InternetManager.CheckInternetConnection())
            {
                InternetManager.OpenURL(link);
            }
        }

        private void OnLoadingStoreInfo(string result)
        {
            if (_instance != null)
            {
                _instance._nativePopupManager.HidePreloader();
            }
        }
    }
}
