/*
 * Shows a consent window whose accept button fires a GdprInitializeSignal on the SignalBus and
 * then hides the window. A click on the link "options" in the welcome text opens a native popup,
 * and any other link is opened as a URL.
 */
using System.Collections.Generic;
using Briralix.Localization;
using Briralix.Polygon2d.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// Empty marker type; it carries no data, and only the act of firing it matters.
    /// </summary>
    public class GdprInitializeSignal
    {
        
    }

    public class UIGdprWindow : MonoBehaviour
    {
        public const string PrefabName = "UIGdprWindow";
        
        [SerializeField]
        private Button _acceptWelcomeButton;
        [SerializeField]
        private UILocalizationPlatformText _welcomeText;

        [SerializeField]
        private LocalizationKey _optionsTitleKey;
        [SerializeField]
        private LocalizationKey _optionsMessageKey;

        [SerializeField]
        private UICanvasAlphaTween _tweener;

        [SerializeField]
        private List<UILocalizationAbstract> _localizationItems;

        [Inject]
        private readonly SignalBus _signalBus;
        [Inject]
        private readonly NativePopupManager _nativePopupManager;

        private void Awake()
        {
            _acceptWelcomeButton.onClick.AddListener(Close);
            
            _welcomeText.AddHrefClick(OpenLink);
        }

        /// <summary>
        /// Localizes every assigned item before the fade plays, skipping null list entries.
        /// </summary>
        public void Show()
        {
            foreach (var item in _localizationItems)
            {
                if (item != null)
                {
                    item.ForceLocalize();
                }
            }
            
            _tweener.Play(true);
        }

        private void OpenLink(string link)
        {
            // "options" is not a URL but a marker for the popup built from the two serialized
            // localization keys.
            if (link == "options")
            {
                _nativePopupManager.ShowPopup(_optionsTitleKey, _optionsMessageKey);
            }
            else
            {
                InternetManager.OpenURL(link);
            }
        }

        private void Close()
        {
            _signalBus.Fire<GdprInitializeSignal>();

            gameObject.SetActive(false);
        }
    }
}
