/*
 * Holds the game's runtime data models (image catalogue, categories, localization, purchases,
 * music, banners, user data, drawing progress and boosters) and persists them as binary save
 * files. LoadGameConfig starts one coroutine per model in parallel and counts them down. Each load
 * tries the save in persistentDataPath, then its .old backup, then the same pair in the previously
 * recorded assets folder, and last a JSON copy in streaming assets. Once every load reports back,
 * it runs version checks and deletes assets of completed images before invoking the callback.
 * Setters and Save* methods write through WriteFile or WriteText, which share one lock-guarded set
 * of in-flight paths so each file has one writer at a time and is swapped in via .new and .old
 * files. Zenject drives Initialize and LateDispose, but data is only loaded when Initialize(true)
 * or LoadGameConfig is called.
 */
namespace Briralix.Polygon2d
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Networking;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using System.Runtime.Serialization.Formatters.Binary;
    using Zenject;

    /// <summary>
    /// Central store for game data: lazily created models, predicates over image, unlock and
    /// progress state, and the save/load pipeline used by every model setter.
    /// </summary>
    public class RuntimeGameConfig : IInitializable, ILateDisposable
    {
        #region static

        /// <summary>
        /// Backing field for Instance; created on first access if no instance was stored.
        /// </summary>
        private static RuntimeGameConfig _instance;

        /// <summary>
        /// Builds the object with the plain constructor, so an instance made here has its [Inject]
        /// fields filled only if a container injects into it later.
        /// </summary>
        public static RuntimeGameConfig Instance
        {
            get
            {
                if (_instance == null)
                    return _instance = new RuntimeGameConfig();
                return _instance;
            }
        }

        /// <summary>
        /// Set to true only by the completion callback that Initialize(true) passes to
        /// LoadGameConfig.
        /// </summary>
        public static bool IsInitialized { get; set; }
        public static GameEnums.ImageListMode ViewMode { get; set; }
        public static string CategoryItemKey { get; set; }
        public static DateTime DailyDate { get; set; }

        public static string ImageItemKey { get; set; }

        public static string ViewerSource { get; set; }
        public static string MusicItemKey { get; set; }
        public static GameEnums.ImageColoringMode ImageColoringMode { get; set; }
        public static string Server { get; set; }
        public static int NewUnlockedMusics { get; set; }
        public static DateTime TimeLastUpdateDataBase { get; set; }
        /// <summary>
        /// Full file paths currently being written by WriteFile or WriteText; only read or changed
        /// while holding _objectForSavingList.
        /// </summary>
        private static readonly HashSet<string> _savingItems = new HashSet<string>();
        /// <summary>
        /// Lock and monitor shared by all writers: a writer waits on it while its path is in
        /// _savingItems and pulses it after releasing that path.
        /// </summary>
        private static readonly object _objectForSavingList = new object();

        #endregion

        #region models

        /// <summary>
        /// Getter returns an empty model when nothing has loaded; the setter ignores null or empty
        /// input and keeps the current catalogue.
        /// </summary>
        public ImagesModel Images
        {
            get
            {
                if (_images == null)
                    return _images = new ImagesModel();
                return _images;
            }
            set
            {
                if (value != null && value.Images != null && value.Images.Any())
                {
                    // Rebuilds the dictionary with the newest UpdateDate first and drops entries
                    // whose Asset is null or empty, so every stored image has an asset reference.
                    value.Images = value.Images.OrderByDescending(i => i.Value.UpdateDate)
                        .Where(i => !string.IsNullOrEmpty(i.Value.Asset)).ToDictionary(i => i.Key, i => i.Value);

                    // Clears the per-day cache so the next DailyImages read is rebuilt from the
                    // new catalogue.
                    _dailyImages = null;
                    // Must run before _images is replaced, because it compares the incoming images
                    // with the catalogue still held in _images.
                    FixConflictBonusImages(value);
                    _images = value;
                    // Written on a background task; the setter returns before the file is on disk.
                    SaveObject(ImagesModel.FileName, value, true);
                }
            }
        }

        /// <summary>
        /// Cached list of daily images, rebuilt the first time it is read on a new calendar day or
        /// after the catalogue changes. Results are keyed by image key and ordered newest DailyDate
        /// first.
        /// </summary>
        public Dictionary<string, ImageModel> DailyImages
        {
            get
            {
                if (_dailyImages == null || _dailyImagesListDate != DateTime.Today)
                {
                    _dailyImagesListDate = DateTime.Today;
                    // Takes every catalogue entry flagged Daily; the values are the same
                    // ImageModel objects held in Images, so the Premium changes below are visible
                    // through Images too.
                    _dailyImages = Images.Images.Where(i => i.Value.Daily).ToDictionary(i => i.Key, i => i.Value);
                    if (_dailyImages.Count > 0)
                    {
                        foreach (var pair in _dailyImages)
                        {
                            // Clears any Premium flag first, so only the entry chosen below can
                            // end up premium after a rebuild.
                            pair.Value.Premium = false;
                        }

                        // Fix last day
                        var firstDayToShowDate = DateTime.Today.AddDays(1);
                        // The cutoff is normally tomorrow, letting tomorrow's image appear early.
                        // When tomorrow is the first of a month it is pulled back to today.
                        // Example: on the 14th the cutoff is the 15th; on 31 January tomorrow is 1
                        // February, so the cutoff becomes 31 January and no future image is
                        // listed.
                        if (firstDayToShowDate.Day == 1)
                        {
                            firstDayToShowDate = firstDayToShowDate.AddDays(-1);
                        }

                        // Sorting by UpdateDate first decides which of the entries that
                        // DailyComparer treats as equal is met first by Distinct. The final sort
                        // puts the latest DailyDate at the front, which the check below reads with
                        // First().
                        _dailyImages = _dailyImages
                            .Where(i => i.Value.DailyDate <= firstDayToShowDate)
                            .OrderBy(i => i.Value.UpdateDate)
                            .Distinct(new ImageModel.DailyComparer())
                            .OrderByDescending(i => i.Value.DailyDate)
                            .ToDictionary(i => i.Key, i => i.Value);

                        if (_dailyImages.Count > 0)
                        {
                            // Only the front entry can become premium, and only when IsTomorrow
                            // reports its DailyDate as tomorrow.
                            if (_dailyImages.First().Value.DailyDate.IsTomorrow())
                            {
                                // Skipped when this key is already stored under
                                // LastImageShowPremium in user prefs.
                                if (UserPrefsManager.GetString(GameEnums.UserPrefsKeys.LastImageShowPremium) !=
                                    _dailyImages.First().Value.Key)
                                {
                                    // An image the user has already started keeps Premium off.
                                    if (!IsImageWorkedOn(_dailyImages.First().Value.Key))
                                    {
                                        _dailyImages.First().Value.Premium = true;
                                    }
                                }
                            }
                        }
                    }
                }

                return _dailyImages;
            }
        }

        /// <summary>
        /// Setter ignores null or empty input; accepted categories are saved with the highest
        /// Priority first.
        /// </summary>
        public CategoriesModel Categories
        {
            get
            {
                if (_categories == null)
                    return _categories = new CategoriesModel();
                return _categories;
            }
            set
            {
                if (value != null && value.Categories != null && value.Categories.Count > 0)
                {
                    _categories = value;
                    // value and _categories are the same object here, so the sorted dictionary is
                    // also what gets saved below.
                    _categories.Categories = value.Categories.OrderByDescending(i => i.Value.Priority).ToDictionary(i => i.Key, i => i.Value);
                    SaveObject(@"Categories.save", value, true);
                }
            }
        }


        /// <summary>
        /// Setter keeps the current localization when the incoming one is null or empty; no
        /// reordering is done.
        /// </summary>
        public LocalizationModel Localization
        {
            get
            {
                if (_localization == null)
                    return _localization = new LocalizationModel();
                return _localization;
            }
            set
            {
                if (value != null && value.Localization != null && value.Localization.Count > 0)
                {
                    _localization = value;
                    SaveObject(@"Localization.save", value, true);
                }
            }
        }

        /// <summary>
        /// Loaded with ignoreSaved, so it comes only from the streaming-assets JSON; not lazily
        /// created and stays null if that load fails.
        /// </summary>
        public LocalizationModel DefaultLocalization => _defaultLocalization;

        /// <summary>
        /// Same pattern as the other list models: lazy empty default, and the setter replaces and
        /// saves only a non-empty Items collection.
        /// </summary>
        public PaidItemsModel PaidItems
        {
            get
            {
                if (_paidItems == null)
                    return _paidItems = new PaidItemsModel();
                return _paidItems;
            }
            set
            {
                if (value != null && value.Items != null && value.Items.Count > 0)
                {
                    _paidItems = value;
                    SaveObject(@"PaidItems.save", value, true);
                }
            }
        }

        public MusicsModel Musics
        {
            get
            {
                if (_musics == null)
                    return _musics = new MusicsModel();
                return _musics;
            }
            set
            {
                if (value != null && value.Items != null && value.Items.Count > 0)
                {
                    _musics = value;
                    SaveObject(@"Musics.save", value, true);
                }
            }
        }

        /// <summary>
        /// Unlike the list models, any non-null VersionsModel is accepted and saved, even one with
        /// no content.
        /// </summary>
        public VersionsModel Versions
        {
            get
            {
                if (_versions == null)
                    return _versions = new VersionsModel();
                return _versions;
            }
            set
            {
                if (value != null)
                {
                    _versions = value;
                    SaveObject(@"Versions.save", value, true);
                }
            }
        }

        public OurGamesModel OurGames
        {
            get
            {
                if (_ourGames == null)
                    return _ourGames = new OurGamesModel();
                return _ourGames;
            }
            set
            {
                if (value != null && value.Items != null && value.Items.Count > 0)
                {
                    _ourGames = value;
                    SaveObject(@"OurGames.save", value, true);
                }
            }
        }

        public ServersModel Servers
        {
            get
            {
                if (_servers == null)
                    return _servers = new ServersModel();
                return _servers;
            }
            set
            {
                if (value != null && value.Servers != null && value.Servers.Count > 0)
                {
                    _servers = value;
                    SaveObject(@"Servers.save", value, true);
                }
            }
        }

        /// <summary>
        /// Only a null Events collection is rejected, so an empty events list replaces the current
        /// one and is saved.
        /// </summary>
        public EventsModel Events
        {
            get
            {
                if (_events == null)
                    return _events = new EventsModel();
                return _events;
            }
            set
            {
                if (value != null && value.Events != null)
                {
                    _events = value;
                    SaveObject(@"Events.save", value, true);
                }
            }
        }

        public LocalPushesModel LocalPushes
        {
            get
            {
                if (_localPushes == null)
                    return _localPushes = new LocalPushesModel();
                return _localPushes;
            }
            set
            {
                if (value != null && value.Pushes != null && value.Pushes.Count > 0)
                {
                    _localPushes = value;
                    SaveObject(@"LocalPushes.save", value, true);
                }
            }
        }

        /// <summary>
        /// News is stored with the lowest Priority value first, the opposite order to Categories.
        /// </summary>
        public NewsModel News
        {
            get
            {
                if (_news == null)
                    return _news = new NewsModel();
                return _news;
            }
            set
            {
                if (value != null && value.Items != null && value.Items.Count > 0)
                {
                    value.Items = value.Items.OrderBy(i => i.Value.Priority).ToDictionary(i => i.Key, i => i.Value);

                    _news = value;
                    SaveObject(@"News.save", value, true);
                }
            }
        }

        /// <summary>
        /// Banners are stored with the lowest Priority value first.
        /// </summary>
        public TopBannersModel TopBanners
        {
            get
            {
                if (_topBanners == null)
                    return _topBanners = new TopBannersModel();
                return _topBanners;
            }
            set
            {
                if (value != null && value.Banners != null && value.Banners.Count > 0)
                {
                    value.Banners = value.Banners.OrderBy(i => i.Value.Priority).ToDictionary(i => i.Key, i => i.Value);

                    _topBanners = value;
                    SaveObject(@"TopBanners.save", value, true);
                }
            }
        }

        /// <summary>
        /// Rejects a banner whose target image cannot be used in its current state, then defers to
        /// the banner's own IsAvailable. Types not matched below skip the image checks and go
        /// straight to IsAvailable; NONE is always rejected.
        /// </summary>
        public bool CheckTopBannerAvailable(TopBannersModel.TopBannerModel bannerItem)
        {
            switch (bannerItem.Type)
            {
                case GameEnums.TopBannerType.OPEN_IMAGE:
                {
                    // An open-image banner needs the image in the catalogue and not currently in
                    // progress.
                    if (!IsImageContains(bannerItem.LinkTo) || IsImageInprogress(bannerItem.LinkTo))
                        return false;
                    break;
                }
                case GameEnums.TopBannerType.UNLOCK_IMAGE:
                {
                    // An unlock banner is pointless once the image is already unlocked, or when it
                    // is not in the catalogue.
                    if (!IsImageContains(bannerItem.LinkTo) || IsUnlockedImage(bannerItem.LinkTo))
                        return false;
                    break;
                }
                case GameEnums.TopBannerType.DAILY:
                {
                    // Looks for the daily image dated exactly today; a missing entry yields a
                    // default pair whose Value is null.
                    var current = DailyImages.FirstOrDefault(i => i.Value.DailyDate == DateTime.Today);
                    if (current.Value != null)
                    {
                        // Overwrites the banner's target in place, so the banner keeps pointing at
                        // today's image after this call. When none is found the previous LinkTo is
                        // kept and checked below.
                        bannerItem.LinkTo = current.Key;
                    }

                    if (!IsImageContains(bannerItem.LinkTo) || IsImageCompleted(bannerItem.LinkTo))
                        return false;
                    break;
                }
                case GameEnums.TopBannerType.NONE:
                    return false;
            }

            return bannerItem.IsAvailable;
        }

        /// <summary>
        /// Read-only; replaced only by LoadGameConfig, otherwise an empty default is created on
        /// first read.
        /// </summary>
        public VersionsModel.ConfigModel Configs
        {
            get
            {
                if (_configs == null)
                    return _configs = new VersionsModel.ConfigModel();
                return _configs;
            }
        }

        public RemoteConfigModel RemoteConfig
        {
            get
            {
                if (_remoteConfig == null)
                    return _remoteConfig = new RemoteConfigModel();
                return _remoteConfig;
            }
        }

        public SettingsModel Settings
        {
            get
            {
                if (_settings == null)
                    return _settings = new SettingsModel();
                return _settings;
            }
        }

        public UserDataModel UserData
        {
            get
            {
                if (_userData == null)
                    return _userData = new UserDataModel();
                return _userData;
            }
        }

        /// <summary>
        /// Creates the dictionary inside UserData on first read. SaveUserData and
        /// SaveProgressImages do nothing while UserData.Subscriptions is null, so reading this
        /// property is what makes those saves possible.
        /// </summary>
        public Dictionary<string, UserDataModel.SubscriptionModel> Subscriptions
        {
            get
            {
                if (UserData.Subscriptions == null)
                    return UserData.Subscriptions = new Dictionary<string, UserDataModel.SubscriptionModel>();
                return UserData.Subscriptions;
            }
        }

        /// <summary>
        /// Created inside UserData when missing, so entries added through it are written by
        /// SaveUserData.
        /// </summary>
        public Dictionary<string, DateTime> CompletedImages
        {
            get
            {
                if (UserData.CompletedImages == null)
                    return UserData.CompletedImages = new Dictionary<string, DateTime>();
                return UserData.CompletedImages;
            }
        }


        public Dictionary<string, DateTime> UnlockedMusics
        {
            get
            {
                if (UserData.UnlockedMusics == null)
                    return UserData.UnlockedMusics = new Dictionary<string, DateTime>();
                return UserData.UnlockedMusics;
            }
        }

        public UserDataModel.RewardedLimitModel RewardedLimit
        {
            get
            {
                if (UserData.RewardedLimit == null)
                    return UserData.RewardedLimit = new UserDataModel.RewardedLimitModel();
                return UserData.RewardedLimit;
            }
        }

        /// <summary>
        /// Maps image id to the unlock source and the UTC time of the unlock; filled by
        /// UnlockImage.
        /// </summary>
        public Dictionary<string, Tuple<string, DateTime>> UnlockedImages
        {
            get
            {
                if (UserData.UnlockedImages == null)
                    return UserData.UnlockedImages = new Dictionary<string, Tuple<string, DateTime>>();
                return UserData.UnlockedImages;
            }
        }

        /// <summary>
        /// Wrapper loaded from ProgressImages.save; callers reach its contents through
        /// ProgressImagesGlobal.
        /// </summary>
        private ProgressImagesModel ProgressImages
        {
            get
            {
                if (_progressImages == null)
                    return _progressImages = new ProgressImagesModel();
                return _progressImages;
            }
        }

        /// <summary>
        /// Per-image summary (timestamp and completed flag) of drawing progress; it can be rebuilt
        /// from individual save files by CheckProgressImagesSaves.
        /// </summary>
        public ProgressImagesGlobalModel ProgressImagesGlobal
        {
            get
            {
                if (ProgressImages.ProgressImagesGlobal == null)
                    return ProgressImages.ProgressImagesGlobal = new ProgressImagesGlobalModel();
                return ProgressImages.ProgressImagesGlobal;
            }
        }

        public static string LastUnlockImage { get; set; }

        /// <summary>
        /// Returns false for a null or empty key instead of querying the dictionary.
        /// </summary>
        public bool IsImageContains(string key)
        {
            return !string.IsNullOrEmpty(key) && Images.Images != null && Images.Images.ContainsKey(key);
        }

        /// <summary>
        /// True for any image with a progress entry, whether completed or still in progress.
        /// </summary>
        public bool IsImageWorkedOn(string key)
        {
            return ProgressImagesGlobal.Images != null && ProgressImagesGlobal.Images.ContainsKey(key);
        }

        public bool IsImageInprogress(string key)
        {
            return IsImageWorkedOn(key) && !ProgressImagesGlobal.Images[key].Completed;
        }

        public bool IsImageCompleted(string key)
        {
            return IsImageWorkedOn(key) && ProgressImagesGlobal.Images[key].Completed;
        }

        /// <summary>
        /// Requires the Premium flag, and then either premium images enabled in Configs or a daily
        /// image. A daily image flagged by DailyImages therefore stays premium even when the config
        /// disables premium images.
        /// </summary>
        public bool IsPremium(ImageModel image)
        {
            return image != null && (image.Premium && (Configs.GetEnablePremiumImages || (image.Daily)));
        }

        #region unlock image

        /// <summary>
        /// Hidden catalogue images are the bonus images that need an explicit unlock.
        /// </summary>
        public bool IsImageBonus(string imageId)
        {
            return IsImageContains(imageId) && Images.GetImage(imageId).Hidden;
        }

        public bool IsManualUnlocked(string imageId)
        {
            if (!IsImageContains(imageId))
                return false;
            return UnlockedImages.ContainsKey(imageId);
        }

        /// <summary>
        /// Когда юнлокается - результат помещается в LastUnlockImage
        /// </summary>
        public bool UnlockImage(string imageId, string source, bool sync = false)
        {
            // Records the unlock only when the image is not already treated as unlocked and has no
            // entry yet. An id missing from the catalogue is not treated as unlocked by
            // IsUnlockedImage, so it is recorded too.
            if (!IsUnlockedImage(imageId) && !UnlockedImages.ContainsKey(imageId))
            {
                UnlockedImages.Add(imageId, new Tuple<string, DateTime>(source, DateTime.UtcNow));
                DebugManager.LogFormat("UnlockedImages: {0}", imageId);
                // Saves user data on a background task right after the change.
                SaveUserData(true);
                // With sync true the unlock is recorded silently: LastUnlockImage is left alone
                // and no analytics event is sent.
                if (!sync)
                {
                    LastUnlockImage = imageId;
                    AnalyticsManager.LogImageBonusGet(imageId, source);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Decision order: unknown id is locked; any image with progress is unlocked; a hidden
        /// (bonus) image is unlocked only through UnlockedImages; every other catalogue image is
        /// unlocked. Example: a hidden image the user has already started returns true at the
        /// progress check without consulting UnlockedImages.
        /// </summary>
        public bool IsUnlockedImage(string imageId)
        {
            if (!IsImageContains(imageId))
                return false;
            bool result = false;
            if (IsImageWorkedOn(imageId))
                result = true;
            else if (IsImageBonus(imageId))
            {
                if (IsManualUnlocked(imageId))
                    result = true;
                else
                {
                    result = false;
                }
            }
            else
                result = true;
            
            return result;
        }

        #endregion

        #region magic items

        /// <summary>
        /// Unlike the other model setters this one stores even a null value, but only saves when
        /// the value holds a MagicItems dictionary.
        /// </summary>
        private MagicItemsModel MagicItems
        {
            get
            {
                if (_magicItems == null)
                    return _magicItems = new MagicItemsModel();
                return _magicItems;
            }
            set
            {
                _magicItems = value;
                if (value != null && value.MagicItems != null)
                    SaveObject(@"MagicItems.save", value, true);
            }
        }

        /// <summary>
        /// Booster counts per symbol item, created inside MagicItems when missing so they are
        /// included in SaveMagicItems.
        /// </summary>
        public Dictionary<GameEnums.SymbolItems, uint> Boosters
        {
            get
            {
                if (MagicItems.MagicItems == null)
                    return MagicItems.MagicItems = new Dictionary<GameEnums.SymbolItems, uint>();
                return MagicItems.MagicItems;
            }
        }

        public MagicItemsModel.MagicItemsUnlimModel MagicItemsUnlim
        {
            get
            {
                if (MagicItems.MagicItemsUnlim == null)
                    return MagicItems.MagicItemsUnlim = new MagicItemsModel.MagicItemsUnlimModel();
                return MagicItems.MagicItemsUnlim;
            }
        }

        #endregion

        #endregion


        #region game config

        /// <summary>
        /// Empty; the three [Inject] fields are filled by the Zenject container after construction.
        /// </summary>
        public RuntimeGameConfig()
        {
        }

        /// <summary>
        /// Called by Zenject with manual false, which never starts a load; it only reapplies the
        /// frame mode when data is already loaded.
        /// </summary>
        public void Initialize()
        {
            Initialize(false);
        }

        /// <summary>
        /// A load starts only for a manual call while IsInitialized is false; every other call just
        /// reapplies the frame mode if loading has finished.
        /// </summary>
        public void Initialize(bool manual)
        {
            if (!IsInitialized & manual)
            {
                LoadGameConfig(() =>
                {
                    IsInitialized = true;
                    // Runs after all models are loaded, so Settings reflects the saved file, or a
                    // default model if none could be read.
                    _gameConfig.SetFrameMode(Settings.GreenMode);
                });
            }
            else
            {
                if (IsInitialized)
                {
                    _gameConfig.SetFrameMode(Settings.GreenMode);
                }
            }
        }

        /// <summary>
        /// Saving is gated on UserData.Subscriptions being non-null; the Subscriptions property
        /// creates it on first read.
        /// </summary>
        public void SaveUserData(bool async = false)
        {
            if (UserData.Subscriptions != null)
            {
                SaveObject(@"UserData.save", UserData, async);
                // Records the current persistentDataPath so a later load can search this folder as
                // a fallback and can report when user data that was once saved is no longer found.
                UserPrefsManager.SetString(GameEnums.UserPrefsKeys.last_assets_folder, Application.persistentDataPath, true);
            }
        }

        /// <summary>
        /// Gated on UserData.Subscriptions, not on the progress data itself.
        /// </summary>
        public void SaveProgressImages(bool async = false)
        {
            if (UserData.Subscriptions != null)
            {
                SaveObject(@"ProgressImages.save", ProgressImages, async);
            }
        }

        public void SaveMagicItems(bool async = false)
        {
            if (MagicItems.MagicItems != null)
            {
                SaveObject(@"MagicItems.save", MagicItems, async);
            }
        }

        public void SavePaidItems(bool async = false)
        {
            if (PaidItems.Items != null)
            {
                SaveObject(@"PaidItems.save", PaidItems, async);
            }
        }

        /// <summary>
        /// Checks the backing field, so Settings that were never loaded or read are not written.
        /// </summary>
        public void SaveSettings(bool async = false)
        {
            if (_settings != null)
            {
                SaveObject(@"Settings.save", Settings, async);
            }
        }

        /// <summary>
        /// Always writes; reading Configs creates an empty model first when none is loaded.
        /// </summary>
        public void SaveConfigs(bool async = false)
        {
            SaveObject(@"Configs.save", Configs, async);
        }

        public void SaveRemoteConfigs(bool async = false)
        {
            if (RemoteConfig.Configs != null)
            {
                SaveObject(@"RemoteConfig.save", RemoteConfig, async);
            }
        }

        /// <summary>
        /// Saves under the data_path folder from the game config.
        /// </summary>
        private void SaveObject(string fileName, object obj, bool async = false)
        {
            SaveObject(GameEnums.GameConfigs.data_path, fileName, obj, async);
        }

        /// <summary>
        /// Null objects are ignored; an empty resolved path, such as no base folder, skips the
        /// save.
        /// </summary>
        private void SaveObject(GameEnums.GameConfigs path, string fileName, object obj, bool async = false)
        {
            if (obj == null)
                return;
            var localPath = GetLocalPath(path, fileName);
            if (!string.IsNullOrEmpty(localPath))
            {
                if (async)
                    SaveObjectAsync(localPath, obj);
                else
                    SaveObjectSync(localPath, obj);
            }
        }

        private static void SaveObjectSync(string path, object obj)
        {
            if (!string.IsNullOrEmpty(path))
                WriteFile(path, obj);
        }

        /// <summary>
        /// Fire-and-forget: the caller is not told when the write finishes or fails, and obj is
        /// serialized when the task runs, so changes made after this call may be included.
        /// </summary>
        private static void SaveObjectAsync(string path, object obj)
        {
            if (!string.IsNullOrEmpty(path))
                Task.Run(() => WriteFile(path, obj));
        }

        /// <summary>
        /// Writes obj to path.new, then promotes it: the old file becomes path.old and the new one
        /// takes its place. Writers of the same path are serialized through _savingItems, while
        /// different paths can be written at the same time.
        /// </summary>
        private static void WriteFile(string path, object obj)
        {
            lock (_objectForSavingList)
            {
                // Monitor.Wait releases the lock while waiting, and the loop rechecks because
                // PulseAll wakes waiters for every path.
                while (_savingItems.Contains(path))
                {
                    System.Threading.Monitor.Wait(_objectForSavingList);
                }

                _savingItems.Add(path);
            }

            try
            {
                var formatter = new BinaryFormatter();
                using (Stream stream = new FileStream(path + ".new", FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    formatter.Serialize(stream, obj);
                    stream.Close();
                }

                // Promotes only a non-empty .new file; otherwise the existing save stays in place.
                if (File.Exists(path + ".new") && new FileInfo(path + ".new").Length > 1)
                {
                    if (File.Exists(path))
                    {

                        try
                        {
                            // Removes the previous backup before the swap; a failure here is
                            // logged and the swap is still attempted.
                            if (File.Exists(path + ".old"))
                            {
                                File.Delete(path + ".old");
                            }
                        }
                        catch (Exception e)
                        {
                            DebugManager.LogException(e);
                        }

                        // After this call the fresh data is at path and the previous save is kept
                        // as path.old, which LoadAsync reads when the primary file fails.
                        File.Replace(path + ".new", path, path + ".old");
                        try
                        {
                            using (FileStream writer = new FileStream(path + ".old", FileMode.Append, FileAccess.Write,
                                FileShare.None))
                            {
                                // Appends the AntiduplicateSignature bytes to the end of the
                                // backup copy; a failure here is only logged.
                                writer.Write(GameConstants.AntiduplicateSignature, 0, GameConstants.AntiduplicateSignature.Length);
                                writer.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            DebugManager.LogException(e);
                        }
                    }
                    else
                    {
                        // First save for this path: there is nothing to back up, so the temporary
                        // file is just renamed.
                        File.Move(path + ".new", path);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and the temporary file is removed so a partial write
                // cannot be promoted later; the previous save and backup are left untouched.
                DebugManager.LogException(e);
                try
                {
                    if (File.Exists(path + ".new"))
                        File.Delete(path + ".new");
                }
                catch (Exception ex)
                {
                    DebugManager.LogException(ex);
                }
            }
            finally
            {
                // Always frees the path, even after an error, and wakes every waiting writer so
                // the one for this path can proceed.
                lock (_objectForSavingList)
                {
                    _savingItems.Remove(path);
                    System.Threading.Monitor.PulseAll(_objectForSavingList);
                }
            }
        }

        /// <summary>
        /// Text counterpart of SaveObject: same folder resolution and the same synchronous or
        /// fire-and-forget choice.
        /// </summary>
        public void SaveText(GameEnums.GameConfigs path, string fileName, string text, bool async = false)
        {
            var localPath = GetLocalPath(path, fileName);
            if (!string.IsNullOrEmpty(localPath))
            {
                if (async)
                    SaveTextAsync(localPath, text);
                else
                    SaveTextSync(localPath, text);
            }
        }

        private static void SaveTextSync(string path, string text)
        {
            if (!string.IsNullOrEmpty(path))
                WriteText(path, text);
        }

        private static void SaveTextAsync(string path, string text)
        {
            if (!string.IsNullOrEmpty(path))
                Task.Run(() => WriteText(path, text));
        }

        /// <summary>
        /// Same .new/.old swap and per-path locking as WriteFile, but for UTF-8 text; the old
        /// backup is not deleted first and no signature is appended to it.
        /// </summary>
        private static void WriteText(string path, string text)
        {
            lock (_objectForSavingList)
            {
                while (_savingItems.Contains(path))
                {
                    System.Threading.Monitor.Wait(_objectForSavingList);
                }

                _savingItems.Add(path);
            }

            try
            {
                // Example: saving "a.txt" writes "a.txt.new", then replaces "a.txt", keeping the
                // previous content as "a.txt.old".
                File.WriteAllText(path + ".new", text, Encoding.UTF8);
                if (File.Exists(path + ".new") && new FileInfo(path + ".new").Length > 1)
                {
                    if (File.Exists(path) && File.Exists(path + ".new"))
                    {
                        File.Replace(path + ".new", path, path + ".old");
                    }
                    else if (File.Exists(path + ".new"))
                    {
                        File.Move(path + ".new", path);
                    }
                }
            }
            catch (Exception e)
            {
                DebugManager.LogException(e);
                try
                {
                    if (File.Exists(path + ".new"))
                        File.Delete(path + ".new");
                }
                catch (Exception ex)
                {
                    DebugManager.LogException(ex);
                }
            }
            finally
            {
                lock (_objectForSavingList)
                {
                    _savingItems.Remove(path);
                    System.Threading.Monitor.PulseAll(_objectForSavingList);
                }
            }
        }
        
        /// <summary>
        /// Supplies the folder names for GetLocalPath and the frame mode; null on an instance the
        /// container never injected.
        /// </summary>
        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly FileManager _fileManager;
        [Inject] private readonly GlobalCoroutineManager _coroutineManager;

        /// <summary>
        /// Backing fields stay null until LoadGameConfig assigns them or a lazy getter creates an
        /// empty default.
        /// </summary>
        private UserDataModel _userData;
        private MagicItemsModel _magicItems;
        private ProgressImagesModel _progressImages;
        private ImagesModel _images;
        /// <summary>
        /// Cache for DailyImages, valid only while _dailyImagesListDate equals today.
        /// </summary>
        private Dictionary<string, ImageModel> _dailyImages;
        private DateTime _dailyImagesListDate;
        private CategoriesModel _categories;
        private LocalizationModel _localization;
        private LocalizationModel _defaultLocalization;
        private PaidItemsModel _paidItems;
        private MusicsModel _musics;
        private VersionsModel _versions;
        private OurGamesModel _ourGames;
        private ServersModel _servers;
        private EventsModel _events;
        private LocalPushesModel _localPushes;
        private NewsModel _news;
        private TopBannersModel _topBanners;
        private VersionsModel.ConfigModel _configs;
        private RemoteConfigModel _remoteConfig;
        private SettingsModel _settings;

        /// <summary>
        /// The load runs as a coroutine on the global coroutine manager, so callback is invoked on
        /// a later frame, not during this call.
        /// </summary>
        public void LoadGameConfig(Action callback = null)
        {
            _coroutineManager.StartCoroutine(LoadGameConfigCoroutine(callback));
        }
        
        /// <summary>
        /// Starts one load per model at once. Each block increments coroutinesCount before starting
        /// its load and the load's callback decrements it. The wait below is reached only after
        /// every load has been started, so it ends only when every callback has run.
        /// </summary>
        private IEnumerator LoadGameConfigCoroutine(Action callback = null)
        {            
            var coroutinesCount = 0;
            
            // Localization
            {
                coroutinesCount++;            
                // Localization from the save files, falling back to the bundled JSON.
                _coroutineManager.StartCoroutine(LoadAsync<LocalizationModel>("Localization.save",
                    callback:
                    (LocalizationModel result) =>
                    {
                        _localization = result;
                        coroutinesCount--;
                    }));
            }
            
            // DefaultLocalization
            {
                coroutinesCount++;            
                // Same file name, but ignoreSaved skips the save files, so this is always the
                // bundled JSON copy.
                _coroutineManager.StartCoroutine(LoadAsync<LocalizationModel>("Localization.save",
                    callback:
                    (LocalizationModel result) =>
                    {
                        _defaultLocalization = result;
                        coroutinesCount--;
                    }, ignoreSaved: true));
            }
                                 
            // UserData
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<UserDataModel>("UserData.save",
                    callback:
                    (UserDataModel result) =>
                    {
                        _userData = result;
                        
                        // A recorded assets folder means user data was saved on an earlier run; a
                        // null result then means it was lost, which is reported to analytics.
                        if (result == null && !string.IsNullOrEmpty(UserPrefsManager.GetString(GameEnums.UserPrefsKeys.last_assets_folder)))
                        {
                            AnalyticsManager.LogLostStreamingAssets(Application.persistentDataPath, UserPrefsManager.GetString(GameEnums.UserPrefsKeys.last_assets_folder), "UserData.save");
                        }

                        coroutinesCount--;
                    }));
            }
            
            // Versions
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<VersionsModel>("Versions.save",
                    callback:
                    (VersionsModel result) =>
                    {
                        _versions = result;
                        coroutinesCount--;
                    }));
            }
            
            // ProgressImages
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<ProgressImagesModel>("ProgressImages.save",
                    callback:
                    (ProgressImagesModel result) =>
                    {
                        _progressImages = result;
                        // Runs once progress is loaded, so it can compare the global index with
                        // the save files on disk.
                        CheckProgressImagesSaves();
                        coroutinesCount--;
                    }));
            }
            
            // MagicItems
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<MagicItemsModel>("MagicItems.save",
                    callback:
                    (MagicItemsModel result) =>
                    {
                        _magicItems = result;
                        coroutinesCount--;
                    }));
            }
            
            // Images
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<ImagesModel>(ImagesModel.FileName,
                    callback:
                    (ImagesModel result) =>
                    {
                        // Loaded catalogues are resorted newest first but, unlike the Images
                        // setter, are neither filtered nor saved again.
                        if (result != null)
                        {
                            result.Images = result.Images
                                .OrderByDescending(i => i.Value.UpdateDate)
                                .ToDictionary(i => i.Key, i => i.Value);
                        }
                    
                        _images = result;
                        _dailyImages = null; //reload daily images
                        coroutinesCount--;
                    }));
            }

            // Categories
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<CategoriesModel>("Categories.save",
                    callback:
                    (CategoriesModel result) =>
                    {
                        _categories = result;
                        coroutinesCount--;
                    }));
            }

            // PaidItems
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<PaidItemsModel>("PaidItems.save",
                    callback:
                    (PaidItemsModel result) =>
                    {
                        _paidItems = result;
                        coroutinesCount--;
                    }));
            }

            // Musics
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<MusicsModel>("Musics.save",
                    callback:
                    (MusicsModel result) =>
                    {
                        _musics = result;
                        coroutinesCount--;
                    }));
            }

            // Settings
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<SettingsModel>("Settings.save",
                    callback:
                    (SettingsModel result) =>
                    {
                        _settings = result;
                        coroutinesCount--;
                    }));
            }

            // Servers
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<ServersModel>("Servers.save",
                    callback:
                    (ServersModel result) =>
                    {
                        _servers = result;
                        coroutinesCount--;
                    }));
            }

            // OurGames
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<OurGamesModel>("OurGames.save",
                    callback:
                    (OurGamesModel result) =>
                    {
                        _ourGames = result;
                        coroutinesCount--;
                    }));
            }

            // Events
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<EventsModel>("Events.save",
                    callback:
                    (EventsModel result) =>
                    {
                        _events = result;
                        coroutinesCount--;
                    }));
            }

            // LocalPushes
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<LocalPushesModel>("LocalPushes.save",
                    callback:
                    (LocalPushesModel result) =>
                    {
                        _localPushes = result;
                        coroutinesCount--;
                    }));
            }
                        
            // News
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<NewsModel>("News.save",
                    callback:
                    (NewsModel result) =>
                    {
                        _news = result;
                        coroutinesCount--;
                    }));
            }
                        
            // RemoteConfig
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<RemoteConfigModel>(fileName:@"RemoteConfig.save",
                    callback:
                    (RemoteConfigModel result) =>
                    {
                        _remoteConfig = result;
                        coroutinesCount--;
                    }));
            }
            
            // Configs
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<VersionsModel.ConfigModel>(fileName:@"Configs.save",
                    callback:
                    (VersionsModel.ConfigModel result) =>
                    {
                        _configs = result;
                        coroutinesCount--;
                    }));
            }
                        
            // TopBanners
            {
                coroutinesCount++;            
                _coroutineManager.StartCoroutine(LoadAsync<TopBannersModel>("TopBanners.save",
                    callback:
                    (TopBannersModel result) =>
                    {
                        _topBanners = result;
                        coroutinesCount--;
                    }));
            }

            // Resumes once every load callback has decremented the counter.
            yield return new WaitUntil(() => coroutinesCount <= 0);
            //version
            CheckVersions();

            // Runs after version checks and before the caller's callback, removing downloaded
            // assets for images the user has completed.
            DeleteCompletedAssets();
            AdvancedMethods.SafeInvoke(callback);
        }

        private void CheckVersions()
        {
            // Passes the loaded versions to each of these six models; the lazy getters supply
            // empty models where a load returned null.
            Localization.CheckVersion(Versions);
            Musics.CheckVersion(Versions);
            OurGames.CheckVersion(Versions);
            PaidItems.CheckVersion(Versions);
            Servers.CheckVersion(Versions);
            Events.CheckVersion(Versions);
        }

        /// <summary>
        /// Прочитать файл
        /// </summary>
        /// <param name="localPath">Полный путь</param>
        private static IEnumerator LoadFileAsync<T>(string localPath, Action<T> callback) where T : class
        {
            // Result stays null when the file is missing, has one byte or fewer, or fails to
            // deserialize; errors are logged, and callback is always invoked, possibly with null.
            T result = null;
            if (StorageManager.IsFileExists(localPath))
            {
                var task = Task.Run(() =>
                {
                    try
                    {
                        if (new FileInfo(localPath).Length > 1)
                        {
                            using (Stream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                var formatter = new BinaryFormatter();
                                result = (T) formatter.Deserialize(stream);
                                stream.Close();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DebugManager.LogExceptionFormat(e, "{0}\r\n{1}", localPath, e.Message);
                    }
                });

                // Deserialization runs on the thread pool while the coroutine yields each frame
                // until the task is done.
                yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);
            }

            callback.Invoke(result);
        }

        /// <summary>
        /// Путь: persistentDataPath -> streamingAssetsPath
        /// </summary>
        private IEnumerator LoadAsync<T>(string fileName, Action<T> callback, bool ignoreSaved = false) where T : class
        {
            // Loads from the data_path folder.
            yield return LoadAsync<T>(GameEnums.GameConfigs.data_path, fileName, callback, ignoreSaved);
        }

        /// <summary>
        /// Search order with ignoreSaved false: current folder file, its .old backup, then the same
        /// pair in the recorded previous assets folder, and finally the streaming-assets JSON.
        /// Example for "News.save": the first non-null result is returned, otherwise
        /// "News.save.json" from streaming assets. callback runs exactly once.
        /// </summary>
        private IEnumerator LoadAsync<T>(GameEnums.GameConfigs path, string fileName, Action<T> callback, bool ignoreSaved = false) where T : class
        {
            T result = null;
            var localPath = GetLocalPath(path, fileName);
            if (!ignoreSaved)
            {
                for (int i = 0; i < 2; i++)
                {
                    // The recorded folder comes from user prefs; when none is stored the resolved
                    // path is empty and this pass is skipped.
                    if (i == 1)
                    {
                        //try the last valid save folder
                        localPath = GetLocalPath(path, fileName, false, true);
                    }
                    if (!string.IsNullOrEmpty(localPath))
                    {
                        yield return LoadFileAsync<T>(localPath, loadedObj => { result = loadedObj; });
                        if (result != null)
                        {
                            callback.Invoke(result);
                            yield break;
                        }
                        // Falls back to the backup left by the last successful write.
                        localPath += ".old";
                        yield return LoadFileAsync<T>(localPath, (loadedObj => { result = loadedObj; }));
                        if (result != null)
                        {
                            try
                            {
                                // Thrown and caught at once so the lost primary file is reported
                                // through LogException, while the backup's data is still returned.
                                throw new Exception($"Lost primary save file: {fileName}");
                            }
                            catch (Exception e)
                            {
                                DebugManager.LogException(e);
                            }

                            callback.Invoke(result);
                            yield break;
                        }
                    }
                }
            }
            
            // Last resort: the bundled copy in streaming assets, named after the save file with
            // ".json" appended.
            localPath = GetLocalPath(path, fileName, true) + ".json";
            // UnityWebRequest is used because streaming assets can sit inside a compressed
            // package, such as on Android, where plain file APIs cannot read them.
            using (var request = UnityWebRequest.Get(localPath))
            {
                yield return request.SendWebRequest();
                try
                {
                    if (string.IsNullOrEmpty(request.error))
                    {
                        var jsonString = request.downloadHandler.text;
                        // Marks every JSON error as handled, so a bad member is skipped instead of
                        // losing the whole object.
                        JsonSerializerSettings settings = new JsonSerializerSettings {Error = delegate (object se, Newtonsoft.Json.Serialization.ErrorEventArgs ev)
                        {
                            ev.ErrorContext.Handled = true;
                        }};
                        result = JsonConvert.DeserializeObject<T>(jsonString, settings);
                    }
                }
                catch (Exception e)
                {
                    DebugManager.LogException(e);
                }
            }
            
            // Receives null when the request failed or the JSON could not be read.
            callback.Invoke(result);
        }

        /// <summary>
        /// Adds ".save" when missing, so "img1" and "img1.save" load the same file from the saves
        /// folder, falling back to "img1.save.json" in streaming assets.
        /// </summary>
        public void LoadProgressImage(string fileName, Action<ProgressImagesLocalModel.SavedImageModel> callback)
        {
            if (!fileName.EndsWith(".save"))
                fileName += ".save";
            
            _coroutineManager.StartCoroutine(LoadAsync<ProgressImagesLocalModel.SavedImageModel>(
                GameEnums.GameConfigs.saves_path, fileName, callback));
        }
        
        /// <summary>
        /// Written synchronously, on the calling thread.
        /// </summary>
        public void SaveProgressImage(string fileName, ProgressImagesLocalModel.SavedImageModel image)
        {
            if (!fileName.EndsWith(".save"))
                fileName += ".save";
            
            SaveObject(GameEnums.GameConfigs.saves_path, fileName, image);
        }

        /// <summary>
        /// Resolves the folder name for path through the game config, then builds the full path.
        /// </summary>
        private string GetLocalPath(GameEnums.GameConfigs path, string fileName, bool streamingPath = false, bool checkOldFolder = false)
        {
            return GetLocalPath(_gameConfig.GetGameConfigValue(path), fileName, streamingPath, checkOldFolder);
        }

        /// <summary>
        /// Base folder: streaming assets when streamingPath is set; persistentDataPath when
        /// checkOldFolder is not set; otherwise the folder recorded in prefs. Only the
        /// persistentDataPath case creates the directory. Example: folder "&lt;dir&gt;" and
        /// "x.save" give persistentDataPath/&lt;dir&gt;/x.save. An empty base yields an empty
        /// string, which callers treat as no path.
        /// </summary>
        private static string GetLocalPath(string path, string fileName, bool streamingPath = false, bool checkOldFolder = false)
        {
            string localPath = UserPrefsManager.GetString(GameEnums.UserPrefsKeys.last_assets_folder);
            if (streamingPath || (!checkOldFolder))
            {
                localPath = streamingPath ? Application.streamingAssetsPath : Application.persistentDataPath;
            }
            if (!string.IsNullOrEmpty(localPath))
                {
                localPath = Path.Combine(localPath, path);
                if (!streamingPath && !checkOldFolder)
                    FileManager.CreateDirectory(localPath);
                return Path.Combine(localPath, fileName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the progress index from individual save files when it is missing or lists fewer
        /// images than there are *.save files. An empty fileName makes GetLocalPath return the
        /// saves folder itself.
        /// </summary>
        public void CheckProgressImagesSaves()
        {
            try
            {
                if (_gameConfig != null &&
                    Directory.Exists(GetLocalPath(GameEnums.GameConfigs.saves_path, string.Empty))
                )
                {
                    var files = new DirectoryInfo(GetLocalPath(GameEnums.GameConfigs.saves_path, string.Empty))
                        .GetFiles("*.save");
                    if (files.Length > 0)
                    {
                        if (ProgressImages.ProgressImagesGlobal == null ||
                            ProgressImages.ProgressImagesGlobal.Images == null ||
                            ProgressImages.ProgressImagesGlobal.Images.Count < files.Length)
                        {
                            // Replaces the index with an empty one; entries are added as each
                            // file's load finishes on later frames, and LoadGameConfig does not
                            // wait for them.
                            ProgressImages.ProgressImagesGlobal = new ProgressImagesGlobalModel()
                                {Images = new Dictionary<string, ProgressImagesGlobalModel.SavedImageModel>(files.Length)};

                            foreach (var file in files)
                            {
                                // The file name without extension is used as the image id, and
                                // LoadProgressImage adds ".save" back.
                                var imageId = Path.GetFileNameWithoutExtension(file.FullName);
                                LoadProgressImage(imageId, (image) =>
                                {
                                    if (image != null)
                                    {
                                        var globImage = new ProgressImagesGlobalModel.SavedImageModel()
                                            {Timestamp = image.Timestamp, Completed = image.Completed};
                                        // Skips ids already added by an earlier callback.
                                        if (!ProgressImages.ProgressImagesGlobal.Images.ContainsKey(imageId))
                                            ProgressImages.ProgressImagesGlobal.Images.Add(imageId, globImage);
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugManager.LogException(e);
            }
        }
        /// <summary>
        /// Does nothing when the current catalogue is empty, such as on a first load.
        /// </summary>
        private void FixConflictBonusImages(ImagesModel images)
        {
            if (Images != null && Images.Images != null && Images.Images.Count > 0)
            {
                // Selects incoming images that are newly hidden but were visible in the current
                // catalogue and already started by the user.
                foreach (var image in images.Images.Where(i => i.Value.Hidden && Images.Images.ContainsKey(i.Key) &&
                                                               !Images.GetImage(i.Key).Hidden &&
                                                               IsImageWorkedOn(i.Key)))
                {
                    // Keeps such an image visible, so IsUnlockedImage does not treat it as a
                    // locked bonus image.
                    image.Value.Hidden = false;
                }
            }
        }
        /// <summary>
        /// For each catalogue image whose progress entry is marked completed, asks FileManager to
        /// delete its asset.
        /// </summary>
        private void DeleteCompletedAssets()
        {
            foreach (var image in Images.Images)
            {
                if (ProgressImagesGlobal.Images.ContainsKey(image.Key))
                {
                    if (ProgressImagesGlobal.Images[image.Key].Completed)
                        _fileManager.DeleteAsset(image.Value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes synchronously when the application is quitting, so the data is on disk before the
        /// process ends, and on background tasks otherwise.
        /// </summary>
        public void LateDispose()
        {
            SaveProgressImages(!MonoBehaviourManager.IsApplicationQuit);
            SaveUserData(!MonoBehaviourManager.IsApplicationQuit);
        }
    }
}
