/*
 * Lists the promoted games. It keeps only entries that have an Android link and shows the list
 * only when at least two of them remain.
 */
using System.Linq;
using Zenject;
using UnityEngine;

public class UIOurGamesList : UIImageLoadingList<UIOurGameItem, OurGamesModel.OurGameModel>
{
    private static UIOurGamesList _instance;

    [Inject]
    private readonly NativePopupManager _nativePopupManager;

    public override void Initialize(string listType, System.Collections.Generic.Dictionary<string, OurGamesModel.OurGameModel> items, System.Action<bool> callback = null)
    {
        // Stored statically so that OnLoadingStoreInfo can reach the injected popup manager.
        _instance = this;

        items = items.Where(i => i.Value.Links != null && !string.IsNullOrEmpty(i.Value.Links.Android)).ToDictionary(i => i.Key, i => i.Value);

        // With zero or one usable game, the base list is never built and the callback receives
        // false.
        if (items.Count > 1)
        {            
            base.Initialize(listType, items, callback);
        }
        else
        {
            callback.SafeInvoke(false);
        }
    }

    public static void OpenStoreLink(string link)
    {
        // Without a connection the link is not opened, and the tap does nothing.
        if (InternetManager.CheckInternetConnection())
        {
            Application.OpenURL(link);
        }
    }

    void OnLoadingStoreInfo(string result)
    {
        if (_instance != null)
        {
            _instance._nativePopupManager.HidePreloader();
        }
    }
}
