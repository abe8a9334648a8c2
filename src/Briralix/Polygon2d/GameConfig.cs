using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using static Briralix.Polygon2d.GameDictionaries;
using Briralix.Localization;
using Briralix.Polygon2d.Localization;
using UnityEngine;
using Application = UnityEngine.Application;
using SystemInfo = UnityEngine.SystemInfo;

namespace Briralix.Polygon2d
{
    [CreateAssetMenu(fileName = "GameConfig", menuName = "Briralix/GameConfig", order = 1)]
    public class GameConfig : ScriptableObject
    {
        [Header("Camera")]
        public Vector4 CameraTranslateMinMaxValue = new Vector4(-2, -2, 2, 2);
        public Vector2 CameraMinMaxOrthoZoom = new Vector2(0.1f, 3f);
        public float CameraStartOrthoZoom = 25;
        public AnimationCurve CameraOrthoZoomStepCurve;
        public float CameraOrthoZoomSpeedButton = 1f;

        public AudioType AudioType;
        public List<string> StreamingFiles;

        public float DoubleTapDelay = 1f;

        [Header("Materials")]
        public Material HiddingEffectMaterial;
        public Material BackgroundMaterial;
        public Material ImageMaterial;
        public Material NumbersMaterial;

        public int FrameRate = 60;
        public int GreenFrameRate = 30;

        [Header("Dictionaries")]
        public ScenesDictionary Scenes;
        public PaymentDictionary Payments;
        public PlacementsDictionary Placements;
        public LayersDictionary Layers;
        public SoundsDictionary Sounds;
        public TimeoutsDictionary Timeouts;
        public FontsDictionary Fonts;
        public List<LocalizationItem> LocalizationLocales;
        public LanguageDictionary Languages;
        public List<UILocalizationPlatformText.LinkModel> PlatformLinks;

        public Vector2 UISymbolEnabledSize = new Vector2(1.2f, 1.2f);
        public Vector2 UISymbolDisabledSize = new Vector2(1f, 1f);

        [Header("Firebase data")]
        public string CategoriesBundlePath;

        public string CollectionsBundlePath;
        public string OurGamesBundlePath;
        public string ImagesBundlePath;
        public string NewsBundlePath;

        [Header("GameConfig")]
        public GameConfigDictionary GameConfigs;

        [SerializeField]
        public GameEnums.GameConfigs[] DirectoriesToCreate;

        [Header("RemoteConfig")]
        public string DefaultServer;

        public RemoteConfigDictionary RemoteConfigs;
        public RemoteConfigDictionary RemoteConfigKeys;

        [Header("Settings")]
        public Vector2 AssetImagePosition = new Vector2(0f, 20f);

        public float AddvanceHiddingSpeed = 0.1f;
        public string FilePrefix = "file://";
        public int DownloadQueueCount = 5;

        [Header("Localization")]
        public string DefaultLocalizationKey = "en";

        public string ServerApi
        {
            get { return DebugModeManager.isDebugBuild ? ServerTestApi : ServerDefaultApi; }
        }

        public string ServerDefaultApi = "/db/";
        public string ServerTestApi = "/db_test/";

        [Header("Images")]
        public TextureFormat MusicImageFormat;

        public Vector2Int MusicImageSize = new Vector2Int(128, 128);

        public TextureFormat AppsImageFormat;

        public Vector2Int AppsImageSize = new Vector2Int(512, 512);

        public TextureFormat NewsImageFormat;

        public Vector2Int NewsImageSize = new Vector2Int(512, 512);

        [SerializeField()]
        [Header("Screenshots")]
        TextureFormat ScreenshotsImageFormat;

        [SerializeField()]
        TextureFormat ScreenshotsDefaultImageFormat;

        public Vector2Int ScreenshotsResolution = new Vector2Int(1024, 1024);
        public Vector2Int MiniScreenshotsResolution = new Vector2Int(256, 256);
        public Vector2Int MediumScreenshotsResolution = new Vector2Int(512, 512);

        public Vector2 WatermarkSpace = Vector2.zero;
        public Texture2D Watermark;

        public TextureFormat GetScreenshotsImageFormat(bool user)
        {
            return user ? ScreenshotsImageFormat : ScreenshotsDefaultImageFormat;
        }

        public Vector2Int GetScreenshotsResolution(GameEnums.DevicePower power, bool user)
        {
            switch (power)
            {
                case GameEnums.DevicePower.LOW:
                    return MiniScreenshotsResolution;
                case GameEnums.DevicePower.MEDIUM:
                    return MediumScreenshotsResolution;
                default:
                    return user ? UserScreenshotsResolution : ScreenshotsResolution;
            }
        }

        public Vector2Int UserScreenshotsResolution
        {
            get { return _screenSize; }
        }

        [Header("Tutorial")]
        public float[] TutorialZooming = new float[] { 0.5f, 0.5f };

        public float TutorialMagicAllInActivateCoef = 0.5f;

        public List<GameEnums.TutorialAction> TutorialActions;


        [Header("SDK")]
        public string AppodealAndroidAppKey;

        public string AppodealIosAppKey;
        public string OneSignalKey;

        public string GooglePublicKey;

        [Header("StoreIds")]
        public string AppleUrlId;

        public string AndroidUrlId;

        [Header("Zendesk")]
        public string ZendeskDomainAndroid;

        public string ZendeskDomainIos;
        public string ZendeskApplicationId;
        public string ZendeskClientId;

        public string ZendeskDomain
        {
            get
            {
#if UNITY_IOS
                return ZendeskDomainIos;
#else
                return ZendeskDomainAndroid;
#endif
            }
        }

        static Vector2Int _screenSize = new Vector2Int(Screen.width, Screen.width);
        static GameEnums.DevicePower _devicePower = GameEnums.DevicePower.NONE;

        [System.NonSerialized]
        float _magicAllInActivateCoef = -1;
        public float MagicAllInActivateCoef
        {
            get
            {
                if (TutorialManager.Activate) return TutorialMagicAllInActivateCoef;
                if (DebugModeManager.isDebugBuild) return 0;

                if (_magicAllInActivateCoef < 0)
                {
                    _magicAllInActivateCoef = GetRemoteConfigValue(GameEnums.RemoteConfigs.hat_booster_activate_percents, 0f);
                }

                return _magicAllInActivateCoef;
            }
        }

        public int GetImageBeforeShowHatWindow
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.images_before_show_hat_window, 0);
            }
        }
        public int GetShowCanceledUnlimitedBoostersBannerPerDay
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.show_canceled_unlimited_boosters_banner_per_day, 0);
            }
        }
        public int GetAdsWhiteScreenTime
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.ads_white_screen_time, 0);
            }
        }
        public bool ShowBannerAfterTutor
        {
            get
            {
                return GetRemoteConfigBooleanValue(GameEnums.RemoteConfigs.tutor_next_image_banner, false);
            }
        }

        [System.NonSerialized]
        Color _numberHintColor = Color.clear;
        public Color NumberHintColor
        {
            get
            {
                return GetColor(ref _numberHintColor, GameEnums.RemoteConfigs.symbol_enabled_color);
            }
        }

        [System.NonSerialized]
        Color _borderColorFull = Color.clear;
        public Color BorderColorFull
        {
            get
            {
                return GetColor(ref _borderColorFull, GameEnums.RemoteConfigs.borders_full_color);
            }
        }

        [System.NonSerialized]
        Color _borderColorLite = Color.clear;
        public Color BorderColorLite
        {
            get
            {
                return GetColor(ref _borderColorLite, GameEnums.RemoteConfigs.borders_lite_color);
            }
        }

        Color GetColor(ref Color color, GameEnums.RemoteConfigs key)
        {
            if (color == Color.clear)
            {
                string htmlColor = GetRemoteConfigValue(key, "");
                ColorUtility.TryParseHtmlString(htmlColor, out color);
            }
            return color;
        }

        public Dictionary<GameEnums.SymbolItems, uint> GetBoostersRewardedCount
        {
            get
            {
                Dictionary<GameEnums.SymbolItems, uint> boosters = new Dictionary<GameEnums.SymbolItems, uint>();
                string rawConfig = GetRemoteConfigValue(GameEnums.RemoteConfigs.boosters_rewarded_count, "");
                Regex regex = new Regex(@"(\d+)(\-)(\d+)");
                MatchCollection matchCollection = regex.Matches(rawConfig);
                foreach (Match match in matchCollection)
                {
                    try
                    {
                        GameEnums.SymbolItems symbol = (GameEnums.SymbolItems)System.Enum.Parse(typeof(GameEnums.SymbolItems), match.Groups[1].Value);
                        if (!boosters.ContainsKey(symbol)) boosters.Add(symbol, uint.Parse(match.Groups[3].Value));
                    }
                    catch (System.Exception ex)
                    {
                        DebugManager.LogException(ex);
                    }
                }
                return boosters;
            }
        }

        public float GetCameraOrthoZoomSpeed
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.camera_ortho_zoom_speed, 0f);
            }
        }

        public float GetCameraOrthoZoomSpeedMouse
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.camera_ortho_zoom_speed_mouse, 0f);
            }
        }

        public float GetCameraTranslateSpeed
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.camera_translate_speed, 0f);
            }
        }

        public float GetCameraTranslateSpeedMouse
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.camera_translate_speed_mouse, 0f);
            }
        }

        [System.NonSerialized]
        float _numbersOpacityLight = -1;
        public float NumbersOpacityLight
        {
            get
            {
                if (_numbersOpacityLight < 0) _numbersOpacityLight = GetRemoteConfigValue(GameEnums.RemoteConfigs.numbers_opacity_light, 0f);
                return _numbersOpacityLight;
            }
        }

        [System.NonSerialized]
        float _numbersOpacityDark = -1;
        public float NumbersOpacityDark
        {
            get
            {
                if (_numbersOpacityDark < 0) _numbersOpacityDark = GetRemoteConfigValue(GameEnums.RemoteConfigs.numbers_opacity_dark, 0f);
                return _numbersOpacityDark;
            }
        }

        [System.NonSerialized]
        float _numbersOpacityActive = -1;
        public float NumbersOpacityActive
        {
            get
            {
                if (_numbersOpacityActive < 0) _numbersOpacityActive = GetRemoteConfigValue(GameEnums.RemoteConfigs.numbers_opacity_active, 0f);
                return _numbersOpacityActive;
            }
        }

        [System.NonSerialized]
        float _numbersOpacityWhite = -1;
        public float NumbersOpacityWhite
        {
            get
            {
                if (_numbersOpacityWhite < 0) float.TryParse(GetRemoteConfigValue(GameEnums.RemoteConfigs.numbers_opacity_white, ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _numbersOpacityWhite);
                return _numbersOpacityWhite;
            }
        }

        public int GetDailyRewardTime()
        {
            string value = GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_time, "");

            Regex rgx = new Regex(@"(\d{1,2})\:(\d{1,2})");
            if (rgx.IsMatch(value))
            {
                int hours = int.Parse(rgx.Match(value).Groups[1].Value);
                return int.Parse(rgx.Match(value).Groups[2].Value) + hours * 60;
            }
            return 0;
        }

        public int GetDailyRewardTimeNotification()
        {
            string value = GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_notification_time, "");


            Regex rgx = new Regex(@"(\d{1,2})\:(\d{1,2})");
            if (rgx.IsMatch(value))
            {
                int hours = int.Parse(rgx.Match(value).Groups[1].Value);
                return int.Parse(rgx.Match(value).Groups[2].Value) + hours * 60;
            }

            return 0;
        }

        public Dictionary<GameEnums.SymbolItems, int> GetDailyRewardBoosters
        {
            get
            {
                Dictionary<GameEnums.SymbolItems, int> boosters = new Dictionary<GameEnums.SymbolItems, int>();
                string rawConfig = GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_boosters, "");
                Regex regex = new Regex(@"(\d+)(\-)(\d+)");
                MatchCollection matchCollection = regex.Matches(rawConfig);
                foreach (Match match in matchCollection)
                {
                    try
                    {
                        GameEnums.SymbolItems symbol = (GameEnums.SymbolItems)System.Enum.Parse(typeof(GameEnums.SymbolItems), match.Groups[1].Value);
                        if (!boosters.ContainsKey(symbol)) boosters.Add(symbol, int.Parse(match.Groups[3].Value));
                    }
                    catch (System.Exception ex)
                    {
                        DebugManager.LogException(ex);
                    }
                }
                return boosters;
            }
        }

        public int GetDailyRewardMinBoosters
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_min_boosters, 0);
            }
        }

        public int GetDailyRewardMaxBoosters
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_max_boosters, 0);
            }
        }

        public int GetDailyRewardMinBoostersCount
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_min_count, 0);
            }
        }

        public int GetDailyRewardMaxBoostersCount
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_max_count, 0);
            }
        }

        public int GetHighlightPulseCount
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.highlight_pulse_count, 0);
            }
        }

        public float GetHighlightDelay
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.highlight_delay, 0f);
            }
        }

        [System.NonSerialized]
        string _imagesBundlePath;
        public string GetImagesBundlePath()
        {
            if (_imagesBundlePath == null) _imagesBundlePath = Path.Combine(ImagesBundlePath, "android");
            return _imagesBundlePath;
        }

        public string GetTopBannersPath
        {
            get
            {
                return GetGameConfigValue(GameEnums.GameConfigs.top_banners_path);
            }
        }

        public string GetTopBannersBundlePath
        {
            get
            {
                return Path.Combine(GetBundlePath(), GetTopBannersPath, "android");
            }
        }

        public string GetLocalizationKey()
        {
            if (Languages.ContainsKey(Application.systemLanguage)) return Languages[Application.systemLanguage];
            return DefaultLocalizationKey;
        }

        public int GetLayer(GameEnums.Layers layer)
        {
            return LayerMask.NameToLayer(Layers[layer]);
        }

        public GameEnums.DevicePower GetDevicePower
        {
            get
            {
                if (GetRemoteConfigBooleanValue(GameEnums.RemoteConfigs.check_device_power, false))
                {
                    if (_devicePower == GameEnums.DevicePower.NONE)
                    {
                        int deviceMemorySize = SystemInfo.systemMemorySize;
                        if (deviceMemorySize >= 3500) _devicePower = GameEnums.DevicePower.HIGHT;
                        else if (deviceMemorySize >= 2500) _devicePower = GameEnums.DevicePower.MEDIUM;
                        else _devicePower = GameEnums.DevicePower.LOW;
                    }
                    return _devicePower;
                }
                else
                {
                    return GameEnums.DevicePower.LOW;
                }
            }
        }

        public string GetPlacement(GameEnums.Placements placement)
        {
            string adsName = string.Empty;

            switch (placement)
            {
                case GameEnums.Placements.InterGameStart_phone:
                case GameEnums.Placements.InterGameStart_iphone:
                    RemoteConfigs.TryGetValue(GameEnums.RemoteConfigs.ads_game_start_phone_placement, out adsName);
                    break;

                case GameEnums.Placements.InterGameStart_tablet:
                case GameEnums.Placements.InterGameStart_ipad:
                    RemoteConfigs.TryGetValue(GameEnums.RemoteConfigs.ads_game_start_tablet_placement, out adsName);
                    break;

                case GameEnums.Placements.InterGameLeft_phone:
                case GameEnums.Placements.InterGameLeft_iphone:
                    RemoteConfigs.TryGetValue(GameEnums.RemoteConfigs.ads_game_left_phone_placement, out adsName);
                    break;

                case GameEnums.Placements.InterGameLeft_tablet:
                case GameEnums.Placements.InterGameLeft_ipad:
                    RemoteConfigs.TryGetValue(GameEnums.RemoteConfigs.ads_game_left_tablet_placement, out adsName);
                    break;
            }

            if (string.IsNullOrEmpty(adsName)) Placements.TryGetValue(placement, out adsName);

            return adsName;
        }

        public void CreateDirectories(GameEnums.GameConfigs[] createdFolders)
        {
            string root = Application.persistentDataPath;
            foreach (var folder in createdFolders)
            {
                FileManager.CreateDirectory(Path.Combine(root, GetGameConfigValue(folder)));
            }
        }

        public static void SetScreenSize(Vector2 screenSize)
        {
            SetScreenSize(new Vector2Int((int)screenSize.x, (int)screenSize.x));
        }

        public static void SetScreenSize(Vector2Int screenSize)
        {
            _screenSize = screenSize;
        }

        public void SetFrameMode(bool green = false)
        {
            if (green) SetFrameRate(GreenFrameRate);
            else SetFrameRate(FrameRate);
        }

        public static void SetFrameRate(int rate)
        {
            DebugManager.LogFormat("SetFrameRate: {0}", rate);
            Application.targetFrameRate = rate;
        }

        public static int GetSdk()
        {
            using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
            {
                return version.GetStatic<int>("SDK_INT");
            }
        }

        public string GetGameConfigValue(GameEnums.GameConfigs key, string defaultValue = "")
        {
            return GetGameConfigValue<string>(key, defaultValue);
        }

        public T GetGameConfigValue<T>(GameEnums.GameConfigs key, T defaultValue = default(T))
        {
            T convertToValue;
            string rawValue;
            GameConfigs.TryGetValue(key, out rawValue);

            if (string.IsNullOrEmpty(rawValue) || !AdvancedMethods.TryConvert<T>(rawValue, out convertToValue))
            {
                convertToValue = defaultValue;
            }

            return convertToValue;
        }

        public string GetScreenshotPath(bool userPath)
        {
            return Path.Combine(GetGameConfigValue(GameEnums.GameConfigs.screenshots_path), userPath ? GetGameConfigValue(GameEnums.GameConfigs.screenshots_user) : GetGameConfigValue(GameEnums.GameConfigs.screenshots_default));
        }

        public string GetBundlePath()
        {
            return GetGameConfigValue(GameEnums.GameConfigs.bundle_path);
        }

        public string GetDataPath()
        {
            return Path.Combine(Application.persistentDataPath, GetGameConfigValue(GameEnums.GameConfigs.data_path));
        }

        public string GetSavesPath()
        {
            return Path.Combine(Application.persistentDataPath, GetGameConfigValue(GameEnums.GameConfigs.saves_path));
        }

        public string GetRemoteConfigKey(GameEnums.RemoteConfigs key)
        {
            RemoteConfigKeys.TryGetValue(key, out var value);
            // With no mapping, the enum name itself is the remote key, so unmapped entries still
            // resolve.
            if (string.IsNullOrEmpty(value)) value = key.ToString();
            return value;
        }

        public string GetRemoteConfigValue(GameEnums.RemoteConfigs key, string defaultValue = "")
        {
            return GetRemoteConfigValue<string>(key, defaultValue);
        }

        public bool GetRemoteConfigBooleanValue(GameEnums.RemoteConfigs key, bool defaultValue = false)
        {
            return GetRemoteConfigValue(key, defaultValue ? "1" : "0") == "1";
        }

        public T GetRemoteConfigValue<T>(GameEnums.RemoteConfigs key, T
            defaultValue = default(T))
        {
            T convertToValue = defaultValue;
            try
            {
                string rawValue;
                RemoteConfigs.TryGetValue(key, out rawValue);

                if (string.IsNullOrEmpty(rawValue) || !AdvancedMethods.TryConvert<T>(rawValue, out convertToValue))
                {
                    convertToValue = defaultValue;
                }
            }
            catch (System.Exception ex)
            {
                DebugManager.LogException(ex);
            }
            return convertToValue;
        }

        public void SetRemoteConfigValue(string key, string value)
        {
            GameEnums.RemoteConfigs convertedKey;

            if (System.Enum.TryParse(key, out convertedKey)) SetRemoteConfigValue(convertedKey, value);
        }

        public void SetRemoteConfigValue(GameEnums.RemoteConfigs key, string value)
        {
            if (RemoteConfigs.ContainsKey(key))
                RemoteConfigs[key] = value;
            else
                RemoteConfigs.Add(key, value);
        }

        public int CompleteImagesForUnlockMusic
        {
            get
            {
                return GetRemoteConfigValue(GameEnums.RemoteConfigs.complete_images_for_unlock_music, 0);
            }
        }

        public bool ShowSpecialBanner
        {
            get
            {
                return GetRemoteConfigBooleanValue(GameEnums.RemoteConfigs.no_reward_screen, false);
            }
        }
    }
}
