/*
 * Holds game-wide settings as a Unity asset: inspector-set fields for camera, materials, image
 * formats, store and service keys, plus enum-keyed dictionaries for scenes, layers, sounds and
 * other lookups. Reads go through GetGameConfigValue and GetRemoteConfigValue, which fall back to
 * a default when a key is missing or empty. Many properties re-parse remote strings on every
 * access into ints, floats, colors, minute counts or "type-count" maps. Remote values are stored
 * at runtime through SetRemoteConfigValue, either by enum or by the string name that
 * RemoteConfigKeys maps to that enum. A few static fields cache screen size and device power
 * across all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

[CreateAssetMenu(fileName = "GameConfig", menuName = "Briralix/GameConfig", order = 1)]
public class GameConfig : ScriptableObject
{
    /// <summary>
    /// Static, so it is set once when the class is first used and is shared by every instance;
    /// SetScreenSize swaps in a new array, and UserScreenshotsResolution hands out this same array
    /// reference.
    /// </summary>
    private static int[] _screenSize = new[] { Screen.width, Screen.width };
    public AnimationCurve CameraOrthoZoomStepCurve;
    [Header("Camera")] public Vector4 CameraTranslateMinMaxValue = new Vector4(-2f, -2f, 2f, 2f);
    public float CameraOrthoZoomSpeedTouch = 1f / 10f;
    public float CameraOrthoZoomSpeedMouse = 1f / 2.5f;
    public Vector2 CameraMinMaxOrthoZoom = new Vector2(0.1f, 3.0f);

    public int FrameRate = 60;

    public AudioType AudioType;

    [Header("Materials")] public Material HiddingEffectMaterial;
    public Material BackgroundMaterial;
    public Material NumbersMaterial;

    public float CameraOrthoZoomSpeedButton = 1f;

    public float DoubleTapDelay = 1f;

    [Header("Layouts")] public Vector2 MinMaxMaterialZoom = new Vector2(15, 80);

    public Vector2 UISymbolEnabledSize = new Vector2(1.2f, 1.2f);
    public Vector2 UISymbolDisabledSize = new Vector2(1f, 1f);

    [Header("Settings")] public Vector2 AssetImagePosition = new Vector2(0, 20);

    public float AddvanceHiddingSpeed = 0.1f;
    public float WaitBeforeUnloadingTexture = 1f;

    public Vector2 SymbolsOpacity = new Vector2(0.9f, 1);

    public string FilePrefix = "file://";
    public int DownloadQueueCount = 5;

    [Header("Dictionaries")] public GameDictionaries.ScenesDictionary Scenes;
    public GameDictionaries.PaymentDictionary Payments;
    public GameDictionaries.UserPrefsDictionary UserPrefs;
    public GameDictionaries.PlacementsDictionary Placements;
    public GameDictionaries.LayersDictionary Layers;
    public GameDictionaries.SoundsDictionary Sounds;
    public GameDictionaries.EventsDictionary Events;

    [Header("Localization")] public string DefaultLocalizationKey = "en";
    public string ServerDefaultApi = "/db/";
    public string ServerTestApi = "/db_test/";

    public List<LocalizationItem> LocalizationLocales;

    /// <summary>
    /// Evaluated on each access, so the test or default API path follows the current value of
    /// DebugModeManager.isDebugBuild.
    /// </summary>
    public string ServerApi => DebugModeManager.isDebugBuild ? ServerTestApi : ServerDefaultApi;

    public GameDictionaries.LanguageDictionary Languages;

    public GameDictionaries.LocalizationDictionary Localization;

    public List<UILocalizationPlatformText.LinkModel> PlatformLinks;

    #region FIREBASE

    [Header("Firebase data")] public string CategoriesBundlePath;
    public string CollectionsBundlePath;
    public string OurGamesBundlePath;
    public string ImagesBundlePath;

    [Header("GameConfig")] public GameDictionaries.GameConfigDictionary GameConfigs;

    #endregion

    #region IMAGES

    [Header("Images")] public TextureFormat CollectionImageFormat;

    public int[] CollectionImageSize;

    public TextureFormat CollectionIconFormat;

    public int[] CollectionIconSize;

    public TextureFormat CategoryImageFormat;
    public TextureFormat CategoryIconFormat;

    public int[] CategoryImageSize;


    public int[] CategoryIconSize;


    public TextureFormat MusicImageFormat;


    public int[] MusicImageSize;

    public TextureFormat AppsImageFormat;


    public int[] AppsImageSize;

    /// <summary>
    /// Kept private and serialized so the two formats are set in the inspector but read only
    /// through GetScreenshotsImageFormat.
    /// </summary>
    [Header("Screenshots")] [SerializeField]
    private TextureFormat ScreenshotsImageFormat;

    [SerializeField] private TextureFormat ScreenshotsDefaultImageFormat;

    public Texture2D Watermark;

    public TextureFormat GetScreenshotsImageFormat(bool user)
    {
        // Passing true selects the user format; false selects the default format.
        return user ? ScreenshotsImageFormat : ScreenshotsDefaultImageFormat;
    }

    public int[] UserScreenshotsResolution => _screenSize;

    public int[] ScreenshotsResolution = new[] { 1024, 1024 };

    public int[] MiniScreenshotsResolution = new[] { 256, 256 };

    public int[] MediumScreenshotsResolution = new[] { 512, 512 };

    public Vector2 WatermarkSpace = Vector2.zero;

    #endregion

    #region TUTORIAL

    [Header("Tutorial")] public List<GameEnums.TutorialAction> TutorialActions;
    public float[] TutorialZooming = { 0.5f, 0.5f };

    public float TutorialMagicAllInActivateCoef = 0.5f;

    #endregion

    #region SDK

    [Header("SDK")] public string AppodealAndroidAppKey;
    public string AppodealIosAppKey;

    public string OneSignalKey;

    public string GooglePublicKey;

    #endregion

    #region STORES(apple, google..)

    [Header("StoreIds")] public string AppleUrlId;
    public string AndroidUrlId;

    #endregion

    [Header("Zendesk")] public string ZendeskDomainAndroid;
    public string ZendeskDomainIos;

    public string ZendeskDomain => ZendeskDomainAndroid;


    public string ZendeskApplicationId;
    public string ZendeskClientId;

    /// <summary>
    /// Float components are cast to int by truncation, e.g. 1080.7 becomes 1080; a new array
    /// replaces the old one, so arrays fetched earlier through UserScreenshotsResolution keep their
    /// old numbers.
    /// </summary>
    public static void SetScreenSize(Vector2 screenSize)
    {
        _screenSize = new[] { (int)screenSize.x, (int)screenSize.x };
    }

    #region CONFIGS

    public string GetGameConfigValue(GameEnums.GameConfigs key, string defaultValue = "")
    {
        // TryGetValue leaves value null for a missing key, and the next line maps both null and
        // empty to defaultValue, so with the default argument callers get "" rather than null.
        GameConfigs.TryGetValue(key, out var value);
        if (string.IsNullOrEmpty(value)) value = defaultValue;
        return value;
    }

    public string GetScreenshotPath(bool userPath)
    {
        // Joins the base screenshot folder with either the user or the default subfolder;
        // Path.Combine drops an empty part, so an unset subfolder yields just the base path.
        return Path.Combine(GetGameConfigValue(GameEnums.GameConfigs.screenshots_path), userPath
                   ? GetGameConfigValue(GameEnums.GameConfigs.screenshots_user)
                   : GetGameConfigValue(GameEnums.GameConfigs.screenshots_default));
    }

    public string GetBundlePath()
    {
        return GetGameConfigValue(GameEnums.GameConfigs.bundle_path);
    }

    /// <summary>
    /// Parsed with the invariant culture so "0.5" reads the same under any device locale; an unset
    /// key gives "", which float.Parse rejects with a FormatException.
    /// </summary>
    public float CameraTranslateSpeed =>
        float.Parse(GetGameConfigValue(GameEnums.GameConfigs.camera_translate_speed), System.Globalization.CultureInfo.InvariantCulture);

    public string GetRemoteConfigKey(GameEnums.RemoteConfigs key)
    {
        // RemoteConfigKeys maps each enum to its remote name; with no mapping the enum's own name
        // is used, e.g. complete_images_for_unlock_music maps to
        // "complete_images_for_unlock_music".
        RemoteConfigKeys.TryGetValue(key, out var value);
        if (string.IsNullOrEmpty(value)) value = key.ToString();
        return value;
    }

    public GameEnums.RemoteConfigs GetRemoteConfigKey(string value)
    {
        // Reverse lookup from remote name to enum; if several keys share a name, the first in
        // enumeration order wins, and an unknown name gives NONE.
        return RemoteConfigKeys.ContainsValue(value)
            ? RemoteConfigKeys.First(i => i.Value == value).Key
            : GameEnums.RemoteConfigs.NONE;
    }

    #endregion

    #region REMOTE CONFIGS

    [Header("RemoteConfig")] public string DefaultServer;

    /// <summary>
    /// Parsed on each access; a missing or non-numeric remote value throws a FormatException here
    /// instead of falling back.
    /// </summary>
    public int CompleteImagesForUnlockMusic =>
        int.Parse(GetRemoteConfigValue(GameEnums.RemoteConfigs.complete_images_for_unlock_music));

    /// <summary>
    /// True only for the exact string "1"; "true", "01" or an empty value all give false.
    /// </summary>
    public bool ShowSpecialBanner =>
        GetRemoteConfigValue(GameEnums.RemoteConfigs.no_reward_screen) == "1" ? true : false;

    /// <summary>
    /// Checked in order: during the tutorial the local tutorial coefficient wins, then a debug
    /// build forces 0, and only otherwise is the remote percentage parsed with the invariant
    /// culture.
    /// </summary>
    public float MagicAllInActivateCoef => TutorialManager.Activate
        ? TutorialMagicAllInActivateCoef
        : DebugModeManager.isDebugBuild
            ? 0
            : float.Parse(GetRemoteConfigValue(GameEnums.RemoteConfigs.hat_booster_activate_percents), System.Globalization.CultureInfo.InvariantCulture);

    public int GetImageBeforeShowHatWindow =>
        int.Parse(GetRemoteConfigValue(GameEnums.RemoteConfigs.images_before_show_hat_window));

    public int GetShowCanceledUnlimitedBoostersBannerPerDay =>
        int.Parse(GetRemoteConfigValue(GameEnums.RemoteConfigs.show_canceled_unlimited_boosters_banner_per_day));

    public string GetRemoteConfigValue(GameEnums.RemoteConfigs key, string defaultValue = "")
    {
        RemoteConfigs.TryGetValue(key, out var value);
        if (string.IsNullOrEmpty(value)) value = defaultValue;
        return value;
    }

    public void SetRemoteConfigValue(string key, string value)
    {
        // A string key is stored only if RemoteConfigKeys already lists it as a name; unknown
        // names are dropped without any error.
        if (RemoteConfigKeys.ContainsValue(key))
            SetRemoteConfigValue(RemoteConfigKeys.First(i => i.Value == key).Key, value);
    }

    public void SetRemoteConfigValue(GameEnums.RemoteConfigs key, string value)
    {
        // Adds the key on first write and overwrites it afterwards, so repeated remote updates
        // keep one entry per key.
        if (RemoteConfigs.ContainsKey(key) == false)
            RemoteConfigs.Add(key, value);
        else
            RemoteConfigs[key] = value;
    }

    /// <summary>
    /// RemoteConfigKeys holds the remote-side names for each enum, while RemoteConfigs holds the
    /// current values keyed by the same enum.
    /// </summary>
    public GameDictionaries.RemoteConfigDictionary RemoteConfigKeys;
    public GameDictionaries.RemoteConfigDictionary RemoteConfigs;

    public bool ShowBannerAfterTutor =>
       GetRemoteConfigValue(GameEnums.RemoteConfigs.tutor_next_image_banner) == "1" ? true : false;

    #region COLOR

    /// <summary>
    /// Runtime-only caches; Color.clear marks "not parsed yet", so each color is parsed from the
    /// remote value on first use and kept for later reads.
    /// </summary>
    [NonSerialized] private Color _numberHintColor = Color.clear;
    [NonSerialized] private Color _borderColorFull = Color.clear;
    [NonSerialized] private Color _borderColorLite = Color.clear;

    public Color NumberHintColor =>
        GetColor(ref _numberHintColor, GameEnums.RemoteConfigs.symbol_enabled_color);

    public Color BorderColorFull =>
        GetColor(ref _borderColorFull, GameEnums.RemoteConfigs.borders_full_color);

    public Color BorderColorLite =>
        GetColor(ref _borderColorLite, GameEnums.RemoteConfigs.borders_lite_color);

    private Color GetColor(ref Color color, GameEnums.RemoteConfigs key)
    {
        // A remote color that parses to transparent black (#00000000) equals Color.clear and is
        // therefore parsed again on every call; once any other color is cached, later
        // SetRemoteConfigValue changes no longer reach it.
        if (color == Color.clear)
        {
            ColorUtility.TryParseHtmlString(GetRemoteConfigValue(key), out color);
        }

        return color;
    }

    #endregion

    #region BOOSTERS REWARD COUNT

    //string format "1-2,2-4,3-2,4-1,5-1" where "symbol type"-"count"
    public Dictionary<GameEnums.SymbolItems, uint> GetBoostersRewardedCount
    {
        get
        {
            var result = new Dictionary<GameEnums.SymbolItems, uint>();
            var value = GetRemoteConfigValue(GameEnums.RemoteConfigs.boosters_rewarded_count);
            // Each match captures digits, a hyphen and digits, e.g. "1-2,2-4" gives {1: 2, 2: 4};
            // text between pairs, including the separator, is not checked.
            var regExp = new Regex(@"(\d+)(\-)(\d+)");
            foreach (Match item in regExp.Matches(value))
            {
                try
                {
                    // Enum.Parse accepts any numeric string, so a number with no named SymbolItems
                    // member still becomes a key; the first pair for a key wins and later
                    // duplicates are ignored.
                    var key = (GameEnums.SymbolItems)Enum.Parse(typeof(GameEnums.SymbolItems), item.Groups[1].Value);
                    if (!result.ContainsKey(key))
                        result.Add(key, uint.Parse(item.Groups[3].Value));
                }
                catch (Exception e)
                {
                    // A pair that fails to parse, such as a count too large for uint, is logged
                    // and skipped while the remaining pairs are still read.
                    DebugManager.LogException(e);
                }
            }

            return result;
        }
    }

    #endregion

    #region DAILY REWARD

    // 11:20 11 ч 20 мин
    public int GetDailyRewardTime()
    {
        var value = GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_time);
        // "11:20" becomes 11 * 60 + 20 = 680 minutes; the pattern is not anchored and does not
        // range-check, so "99:99" gives 6039, and no match gives 0.
        var regExp = new Regex(@"(\d{1,2})\:(\d{1,2})");
        if (regExp.IsMatch(value))
        {
            var hour = int.Parse(regExp.Match(value).Groups[1].Value);
            var minute = int.Parse(regExp.Match(value).Groups[2].Value);
            minute += hour * 60;
            return minute;
        }

        return 0;
    }

    public int GetDailyRewardTimeNotification()
    {
        // Same "hh:mm" to minutes conversion as GetDailyRewardTime, but read from the notification
        // time key.
        var value = GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_notification_time);
        var regExp = new Regex(@"(\d{1,2})\:(\d{1,2})");
        if (regExp.IsMatch(value))
        {
            var hour = int.Parse(regExp.Match(value).Groups[1].Value);
            var minute = int.Parse(regExp.Match(value).Groups[2].Value);
            minute += hour * 60;
            return minute;
        }

        return 0;
    }

    //string format "1-2,2-4,3-2,4-1,5-1" where "symbol type"-"count"
    public Dictionary<GameEnums.SymbolItems, int> GetDailyRewardBoosters
    {
        get
        {
            // Same "type-count" parsing as GetBoostersRewardedCount, with signed int counts
            // instead of uint.
            var result = new Dictionary<GameEnums.SymbolItems, int>();
            var value = GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_boosters);
            var regExp = new Regex(@"(\d+)(\-)(\d+)");
            foreach (Match item in regExp.Matches(value))
            {
                try
                {
                    var key = (GameEnums.SymbolItems)Enum.Parse(typeof(GameEnums.SymbolItems), item.Groups[1].Value);
                    if (!result.ContainsKey(key))
                        result.Add(key, int.Parse(item.Groups[3].Value));
                }
                catch (Exception e)
                {
                    DebugManager.LogException(e);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Like the other int properties in this region, these four throw a FormatException when the
    /// remote value is missing.
    /// </summary>
    public int GetDailyRewardMinBoosters =>
        int.Parse(GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_min_boosters));

    public int GetDailyRewardMaxBoosters =>
        int.Parse(GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_max_boosters));

    public int GetDailyRewardMinBoostersCount =>
        int.Parse(GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_min_count));

    public int GetDailyRewardMaxBoostersCount =>
        int.Parse(GetRemoteConfigValue(GameEnums.RemoteConfigs.daily_reward_max_count));

    #endregion

    #endregion


    /// <summary>
    /// Appends a fixed "/android" segment to the serialized ImagesBundlePath.
    /// </summary>
    public string GetImagesBundlePath() => ImagesBundlePath + "/android";

    public string GetLocalizationKey()
    {
        // Maps the device language to a localization key; a language with no entry falls back to
        // DefaultLocalizationKey.
        return Languages.ContainsKey(Application.systemLanguage)
            ? Languages[Application.systemLanguage]
            : DefaultLocalizationKey;
    }

    public int GetLayer(GameEnums.Layers layer)
    {
        // Looks up the layer name for the enum, then resolves it with LayerMask.NameToLayer, which
        // returns -1 for a name not defined in the project.
        return LayerMask.NameToLayer(Layers[layer]);
    }

    /// <summary>
    /// Static cache shared by all instances and kept for the process lifetime; NONE means memory
    /// has not been checked yet.
    /// </summary>
    private static GameEnums.DevicePower _devicePower = GameEnums.DevicePower.NONE;

    public GameEnums.DevicePower GetDevicePower
    {
        get
        {
            // Only when the remote flag is exactly "1" is device memory used; otherwise LOW is
            // returned and the cache is left untouched.
            if (GetRemoteConfigValue(GameEnums.RemoteConfigs.check_device_power) == "1")
            {
                if (_devicePower == GameEnums.DevicePower.NONE)
                {
                    // systemMemorySize is in megabytes, e.g. 4096 gives HIGHT, 3072 gives MEDIUM
                    // and 2048 gives LOW.
                    var ram = SystemInfo.systemMemorySize;
                    if (ram >= 3500)
                        _devicePower = GameEnums.DevicePower.HIGHT;
                    else if (ram >= 2500)
                        _devicePower = GameEnums.DevicePower.MEDIUM;
                    else
                        _devicePower = GameEnums.DevicePower.LOW;
                }

                return _devicePower;
            }

            return GameEnums.DevicePower.LOW;
        }
    }

    public void CreateDirectories()
    {
        // Every folder below is relative to persistentDataPath; an unset GameConfigs entry gives
        // "", so Path.Combine returns the base directory itself for that step.
        var baseUrl = Application.persistentDataPath;

        var path = Path.Combine(baseUrl, GetGameConfigValue(GameEnums.GameConfigs.bundle_path));
        FileManager.CreateDirectory(path);
        path = Path.Combine(baseUrl, GetGameConfigValue(GameEnums.GameConfigs.storage_musics));
        FileManager.CreateDirectory(path);
        path = Path.Combine(baseUrl, GetGameConfigValue(GameEnums.GameConfigs.screenshots_path));
        FileManager.CreateDirectory(path);
        path = Path.Combine(baseUrl, GetGameConfigValue(GameEnums.GameConfigs.data_path));
        FileManager.CreateDirectory(path);
        path = Path.Combine(baseUrl, GetGameConfigValue(GameEnums.GameConfigs.saves_path));
        FileManager.CreateDirectory(path);
    }
}

/// <summary>
/// Each nested class closes SerializableDictionary over one key/value pair of types, giving Unity's
/// serializer and inspector a concrete non-generic type to store.
/// </summary>
public class GameDictionaries
{
    [Serializable]
    public class GameConfigDictionary : SerializableDictionary<GameEnums.GameConfigs, string>
    {
    }

    [Serializable]
    public class RemoteConfigDictionary : SerializableDictionary<GameEnums.RemoteConfigs, string>
    {
    }

    [Serializable]
    public class LocalizationDictionary : SerializableDictionary<GameEnums.LocalizationKey, string>
    {
    }

    [Serializable]
    public class ScenesDictionary : SerializableDictionary<GameEnums.Scenes, string>
    {
    }

    [Serializable]
    public class PaymentDictionary : SerializableDictionary<GameEnums.PaymentKeys, string>
    {
    }

    [Serializable]
    public class UserPrefsDictionary : SerializableDictionary<GameEnums.UserPrefsKeys, string>
    {
    }

    [Serializable]
    public class LanguageDictionary : SerializableDictionary<SystemLanguage, string>
    {
    }

    [Serializable]
    public class PlacementsDictionary : SerializableDictionary<GameEnums.Placements, string>
    {
    }

    [Serializable]
    public class LayersDictionary : SerializableDictionary<GameEnums.Layers, string>
    {
    }

    [Serializable]
    public class SoundsDictionary : SerializableDictionary<GameEnums.Sounds, AudioClip>
    {
    }

    [Serializable]
    public class EventsDictionary : SerializableDictionary<GameEnums.Events, string>
    {
    }
}
