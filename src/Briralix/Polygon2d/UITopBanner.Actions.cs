/*
 * Drives a clickable top banner. SetItem stores the banner model, wires the button and attaches
 * localization. ParseLink adds a click listener that plays a sound and logs analytics, then a
 * second listener chosen by banner type, which opens a URL, loads the image viewer, opens a paid
 * banner or unlocks an image using the model's LinkTo. Injected services fall back to singleton
 * instances when injection leaves them null, and static accessors reach them through the first
 * instance to run Awake. ClearFonts and ResetFonts are a pair that strips and later restores the
 * fonts of child Text components.
 */
using System.Collections.Generic;
using System.Linq;
using Briralix.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
    public partial class UITopBanner : IBannerBase
    {
        [SerializeField]
        private Button _button;
        [Inject]
        private readonly UIPaidBannerManager paidBanner;

        [Inject]
        private readonly AdsManager adsManager;

        [Inject]
        private readonly SignalBus __signalBus;

        [Inject]
        private SceneLoader __sceneLoader;

        [Inject]
        private RuntimeGameConfig __runtimeGameConfig;

        /// <summary>
        /// Returns the injected loader; if injection left it null, caches SceneLoader.Instance in
        /// the field so later reads skip the lookup.
        /// </summary>
        private SceneLoader sceneLoader
        {
            get
            {
                if (__sceneLoader == null)
                    return __sceneLoader = SceneLoader.Instance;
                return __sceneLoader;
            }
        }

        private RuntimeGameConfig runtimeGameConfig
        {
            get
            {
                if (__runtimeGameConfig == null)
                    return __runtimeGameConfig = RuntimeGameConfig.Instance;
                return __runtimeGameConfig;
            }
        }

        /// <summary>
        /// Set only by the first Awake, so later banners keep the earlier instance and the static
        /// accessors below read that one banner's services.
        /// </summary>
        private static UITopBanner _instance;
        protected static SceneLoader _sceneLoader => _instance.sceneLoader;

        protected static UIPaidBannerManager _paidBanner => _instance.paidBanner;

        protected static AdsManager _adsManager => _instance.adsManager;
        protected static RuntimeGameConfig _runtimeGameConfig => _instance.runtimeGameConfig;
        protected static SignalBus _signalBus => _instance.__signalBus;

        protected virtual void Awake()
        {
            if (_instance == null)
                _instance = this;
            AwakeTopBanner();
        }

        private bool _forceEnable;

        /// <summary>
        /// The first enable only sets the flag; each later enable snaps an attached tweener to its
        /// end state with OnTween(1f).
        /// </summary>
        private void OnEnable()
        {
            if (_forceEnable)
            {
                var tween = GetComponent<IUITweener>();
                if (tween != null)
                    tween.OnTween(1f);
            }
            else
                _forceEnable = true;
        }

        protected override void OnInitialize()
        {
            SetItem(_bannerItem);
        }

        protected virtual void SetItem(TopBannersModel.TopBannerModel bannerItem)
        {
            _bannerItem = bannerItem;
            if (_button != null)
                ParseLink(_button);
            UIDynamicLocalizationManager.Create(gameObject, bannerItem.Localization);
        }

        /// <summary>
        /// The sound and analytics listener is added first, so it runs before the action chosen by
        /// type; a type with no case gets only that first listener.
        /// </summary>
        protected virtual void ParseLink(Button button)
        {
            button.onClick.AddListener(() =>
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                if (!string.IsNullOrEmpty(_bannerItem.EventId))
                {
                    AnalyticsManager.LogTopBannerClickEvent(_bannerItem.Name, _bannerItem.EventId, _bannerItem.LinkTo);
                }
            });
            switch (_bannerItem.Type)
            {
                case GameEnums.TopBannerType.OPEN_LINK:
                    button.onClick.AddListener(OpenLink);
                    break;
                case GameEnums.TopBannerType.OPEN_IMAGE:
                    button.onClick.AddListener(OpenImage);
                    break;
                case GameEnums.TopBannerType.UNLOCK_IMAGE:
                    button.onClick.AddListener(UnlockImage);
                    break;
                case GameEnums.TopBannerType.OPEN_BANNER:
                    button.onClick.AddListener(OpenBanner);
                    break;
                // DAILY shares OpenImage, which derived banners such as the daily-image banner
                // override.
                case GameEnums.TopBannerType.DAILY:
                    button.onClick.AddListener(OpenImage);
                    break;
            }
        }

        protected virtual void OpenLink()
        {
            InternetManager.OpenURL(_bannerItem.LinkTo);
        }

        protected virtual void OpenImage()
        {
            _sceneLoader.LoadViewer(_bannerItem.LinkTo, false, "top_banner");
        }

        protected virtual void OpenBanner()
        {
            _paidBanner.OpenBanner(_bannerItem.LinkTo, _ => { },
                GameEnums.BannerPlacements.top_banner);
        }

        protected virtual void UnlockImage()
        {
            _runtimeGameConfig.UnlockImage(_bannerItem.LinkTo, "top_banner", false);
        }

        /// <summary>
        /// Takes the font off each child Text that has one and returns the originals keyed by Text
        /// for ResetFonts to put back; Texts whose font is already null are left out.
        /// </summary>
        public Dictionary<Text, Font> ClearFonts()
        {
            var fonts = new Dictionary<Text, Font>();
            var texts = gameObject.GetComponentsInChildren<Text>().Where(i => i.font != null);
            foreach (var text in texts)
            {
                fonts.Add(text, text.font);
                text.font = null;
            }

            return fonts;
        }

        public void ResetFonts(Dictionary<Text, Font> dict)
        {
            foreach (var pair in dict)
                pair.Key.font = pair.Value;
        }
    }
}
