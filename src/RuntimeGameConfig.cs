/*
 * Holds the game's data models in one shared instance: loads each from a binary file at startup
 * and writes them back when they change. LoadGameConfig starts one coroutine per file through the
 * injected coroutine manager, waits until every callback has stored its model, then runs its
 * callback; Initialize uses that callback to set IsInitialized. Writes go through SaveObject,
 * which serializes on the calling thread or on the thread pool into a temporary file and then
 * swaps it in. Static state shared by all calls tracks the paths being written (so writes to one
 * file happen one at a time) and a lock object per path being read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

public partial class RuntimeGameConfig : ILateDisposable
{
	#region Singleton

	private static RuntimeGameConfig _instance;

	/// <summary>
	/// Created on first access.
	/// </summary>
	public static RuntimeGameConfig Instance
	{
		get { return _instance ?? (_instance = new RuntimeGameConfig()); }
	}

	#endregion Singleton

	/// <summary>
	/// Supplies the saves_path folder where each image's progress file is kept.
	/// </summary>
	[Inject]
	private readonly GameConfig _gameConfig;

	/// <summary>
	/// Runs every load coroutine; LoadGameConfig needs it injected before it is called.
	/// </summary>
	[Inject]
	private readonly GlobalCoroutineManager _coroutineManager;

	#region Local variables

	/// <summary>
	/// Cached models stay null until loaded or first read; most getters then create an empty model,
	/// which is not written to disk until a setter or Save method runs.
	/// </summary>
	private ImagesModel _images;
	private CategoriesModel _categories;
	private LocalizationModel _localization;
	/// <summary>
	/// Filled only by LoadGameConfig; its getter never creates a model, so it can stay null.
	/// </summary>
	private LocalizationModel _defaultLocalization;
	private UserDataModel _userData;
	private MagicItemsModel _magicItems;
	private ProgressImagesModel _progressImages;
	private PaidItemsModel _paidItems;
	private MusicsModel _musics;
	private VersionsModel _versions;
	private OurGamesModel _ourGames;
	private ServersModel _servers;
	private EventsModel _events;
	private SettingsModel _settings;
	private VersionsModel.ConfigModel _configs;
	private RemoteConfigModel _remoteConfig;

	#endregion Local variables

	/// <summary>
	/// Set true only by the callback that Initialize passes, after all loads have reported back.
	/// </summary>
	public static bool IsInitialized { get; set; }

	/// <summary>
	/// Paths that WriteFile is writing now; a second write to the same path waits until the first
	/// one finishes.
	/// </summary>
	private static readonly HashSet<string> _savingItems = new HashSet<string>();
	/// <summary>
	/// Lock object per path, used by LoadFileAsync while reading that file.
	/// </summary>
	private static readonly Dictionary<string, object> _filesInProgress = new Dictionary<string, object>();
	private static readonly object _objectForSavingList = new object();
	private static readonly object _objectForFilesList = new object();

	public static GameEnums.ImageListMode ViewMode { get; set; }
	public static string CategoryItemKey { get; set; }
	public static string ImageItemKey { get; set; }
	public static string MusicItemKey { get; set; }
	public static GameEnums.ImageColoringMode ImageColoringMode { get; set; }
	public static string Server { get; set; }
	public static int NewUnlockedMusics { get; set; }
	public static DateTime TimeLastUpdateDataBase { get; set; }

	#region Properties

	/// <summary>
	/// True only when image is non-null, premium images are enabled in Configs (a default model if
	/// none was loaded) and the image is marked Premium.
	/// </summary>
	public bool CheckPremium(ImageModel image)
	{
		return image != null && Configs.GetEnablePremiumImages && image.Premium;
	}

	public ImagesModel Images
	{
		get { return _images ?? (_images = new ImagesModel()); }
		// Saves on the thread pool only when the inner collection is non-null; assigning null
		// clears the cache, so the next read creates an empty model.
		set
		{
			_images = value;
			if (value != null && value.Images != null)
			{
				SaveObject(ImagesModel.FileName, value, true);
			}
		}
	}

	public CategoriesModel Categories
	{
		get { return _categories ?? (_categories = new CategoriesModel()); }
		set
		{
			_categories = value;
			if (value != null && value.Categories != null)
			{
				// _categories and value are the same object, so the dictionary rebuilt in
				// descending Priority order is what gets saved; keys come from a dictionary, so
				// ToDictionary meets no duplicates.
				_categories.Categories = value.Categories.OrderByDescending(i => i.Value.Priority).ToDictionary(i => i.Key, i => i.Value);
				SaveObject("Categories.save", value, true);
			}
		}
	}

	public LocalizationModel Localization
	{
		get { return _localization ?? (_localization = new LocalizationModel()); }
		set
		{
			_localization = value;
			if (value != null && value.Localization != null)
			{
				SaveObject("Localization.save", value, true);
			}
		}
	}

	public LocalizationModel DefaultLocalization
	{
		get { return _defaultLocalization; }
	}

	public PaidItemsModel PaidItems
	{
		get { return _paidItems ?? (_paidItems = new PaidItemsModel()); }
		set
		{
			_paidItems = value;
			if (value != null && value.Items != null)
			{
				SaveObject("PaidItems.save", value, true);
			}
		}
	}

	public MusicsModel Musics
	{
		get { return _musics ?? (_musics = new MusicsModel()); }
		set
		{
			_musics = value;
			if (value != null && value.Items != null)
			{
				SaveObject("Musics.save", value, true);
			}
		}
	}

	public VersionsModel Versions
	{
		get { return _versions ?? (_versions = new VersionsModel()); }
		// Unlike the other setters, saves whenever the model itself is non-null.
		set
		{
			_versions = value;
			if (value != null)
			{
				SaveObject("Versions.save", value, true);
			}
		}
	}

	public OurGamesModel OurGames
	{
		get { return _ourGames ?? (_ourGames = new OurGamesModel()); }
		set
		{
			_ourGames = value;
			if (value != null && value.Items != null)
			{
				SaveObject("OurGames.save", value, true);
			}
		}
	}

	public ServersModel Servers
	{
		get { return _servers ?? (_servers = new ServersModel()); }
		set
		{
			_servers = value;
			if (value != null && value.Servers != null)
			{
				SaveObject("Servers.save", value, true);
			}
		}
	}

	public EventsModel Events
	{
		get { return _events ?? (_events = new EventsModel()); }
		set
		{
			_events = value;
			if (value != null && value.Events != null)
			{
				SaveObject("Events.save", value, true);
			}
		}
	}

	/// <summary>
	/// Configs, RemoteConfig, Settings and UserData have no setters; callers change them in place
	/// and persist them with the matching Save method.
	/// </summary>
	public VersionsModel.ConfigModel Configs { get { return _configs ?? (_configs = new VersionsModel.ConfigModel()); } }

	public RemoteConfigModel RemoteConfig { get { return _remoteConfig ?? (_remoteConfig = new RemoteConfigModel()); } }

	public SettingsModel Settings { get { return _settings ?? (_settings = new SettingsModel()); } }

	public UserDataModel UserData { get { return _userData ?? (_userData = new UserDataModel()); } }

	/// <summary>
	/// These create any missing inner collection on UserData, so callers get a non-null dictionary
	/// that is saved with UserData.
	/// </summary>
	public Dictionary<string, UserDataModel.SubscriptionModel> Subscriptions { get { return UserData.Subscriptions ?? (UserData.Subscriptions = new Dictionary<string, UserDataModel.SubscriptionModel>()); } }
	public Dictionary<string, DateTime> CompletedImages { get { return UserData.CompletedImages ?? (UserData.CompletedImages = new Dictionary<string, DateTime>()); } }
	public Dictionary<string, DateTime> UnlockedMusics { get { return UserData.UnlockedMusics ?? (UserData.UnlockedMusics = new Dictionary<string, DateTime>()); } }
	public UserDataModel.RewardedLimitModel RewardedLimit { get { return UserData.RewardedLimit ?? (UserData.RewardedLimit = new UserDataModel.RewardedLimitModel()); } }

	private ProgressImagesModel ProgressImages
	{
		get { return _progressImages ?? (_progressImages = new ProgressImagesModel()); }
	}

	/// <summary>
	/// Creates the index inside ProgressImages when missing, so it is saved by SaveProgressImages.
	/// </summary>
	public ProgressImagesGlobalModel ProgressImagesGlobal
	{
		get { return ProgressImages.ProgressImagesGlobal ?? (ProgressImages.ProgressImagesGlobal = new ProgressImagesGlobalModel()); }
	}

	private MagicItemsModel MagicItems
	{
		get { return _magicItems ?? (_magicItems = new MagicItemsModel()); }
		set
		{
			_magicItems = value;
			if (value != null && value.MagicItems != null)
			{
				SaveObject("MagicItems.save", value, true);
			}
		}
	}

	/// <summary>
	/// Count of each magic item, stored inside MagicItems and saved with it.
	/// </summary>
	public Dictionary<GameEnums.SymbolItems, uint> Boosters { get { return MagicItems.MagicItems ?? (MagicItems.MagicItems = new Dictionary<GameEnums.SymbolItems, uint>()); } }

	public MagicItemsModel.MagicItemsUnlimModel MagicItemsUnlim { get { return MagicItems.MagicItemsUnlim ?? (MagicItems.MagicItemsUnlim = new MagicItemsModel.MagicItemsUnlimModel()); } }
	#endregion Properties

	/// <summary>
	/// Because the flag is set only when loading ends, two calls before that each start a full
	/// load.
	/// </summary>
	public void Initialize()
	{
		if (!IsInitialized)
			LoadGameConfig(() => IsInitialized = true);
	}

	#region Saves & Loads

	/// <summary>
	/// Saves only when Subscriptions is non-null; the Subscriptions property creates it, so any
	/// earlier read of it enables saving. Also records the data folder, which LoadGameConfig later
	/// compares against to detect a lost save.
	/// </summary>
	public void SaveUserData(bool async = false)
	{
		if (UserData.Subscriptions != null)
		{
			SaveObject("UserData.save", UserData, async);
			UserPrefsManager.SetString(GameEnums.UserPrefsKeys.DataPath, Application.persistentDataPath, true);
		}
	}

	/// <summary>
	/// Gated on UserData.Subscriptions, not on the progress model itself.
	/// </summary>
	public void SaveProgressImages(bool async = false)
	{
		if (UserData.Subscriptions != null)
		{
			SaveObject("ProgressImages.save", ProgressImages, async);
		}
	}

	public void SaveMagicItems(bool async = false)
	{
		if (MagicItems.MagicItems != null)
		{
			SaveObject("MagicItems.save", MagicItems, async);
		}
	}

	public void SavePaidItems(bool async = false)
	{
		if (PaidItems.Items != null)
		{
			SaveObject("PaidItems.save", PaidItems, async);
		}
	}

	/// <summary>
	/// Checks the field, so nothing is written if Settings was never loaded or read.
	/// </summary>
	public void SaveSettings(bool async = false)
	{
		if (_settings != null)
		{
			SaveObject("Settings.save", Settings, async);
		}
	}

	/// <summary>
	/// Always writes; the getter supplies a default model if none exists.
	/// </summary>
	public void SaveConfigs(bool async = false)
	{
		SaveObject("Configs.save", Configs, async);
	}

	public void SaveRemoteConfigs(bool async = false)
	{
		if (RemoteConfig.Configs != null)
		{
			SaveObject("RemoteConfig.save", RemoteConfig, async);
		}
	}

	/// <summary>
	/// path is the subfolder under the persistent data folder; the default is "data".
	/// </summary>
	private static void SaveObject(string fileName, object obj, bool async = false, string path = "data")
	{
		if (async)
			SaveAsync(fileName, obj, path);
		else
			SaveSync(fileName, obj, path);
	}

	private static void SaveSync(string fileName, object obj, string path)
	{
		string localPath = GetLocalPath(fileName, path);

		if (!String.IsNullOrEmpty(localPath))
		{
			WriteFile(localPath, obj);
		}
	}

	/// <summary>
	/// Returns before the file is written; obj is serialized later on a pool thread, so changes
	/// made after this call may end up in the file.
	/// </summary>
	private static void SaveAsync(string fileName, object obj, string path)
	{
		string localPath = GetLocalPath(fileName, path);

		if (!String.IsNullOrEmpty(localPath))
		{
			Task.Run(() => WriteFile(localPath, obj));
		}
	}

	private static void WriteFile(string path, object obj)
	{
		// Monitor.Wait releases the lock while waiting and wakes on PulseAll, so same-path writes
		// take turns while other paths go on.
		lock (_objectForSavingList)
		{
			while (_savingItems.Contains(path)) System.Threading.Monitor.Wait(_objectForSavingList);

			_savingItems.Add(path);
		}

		try
		{
			// Writing to a ".new" file first leaves the existing save untouched if serialization
			// fails.
			using (var stream = File.Open(path + ".new", FileMode.Create))
			{
				var binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(stream, obj);

				stream.Close();
			}

			// Swaps only when the temp file holds more than one byte; File.Replace keeps the
			// previous save as ".old".
			if (File.Exists(path + ".new") && new FileInfo(path + ".new").Length > 1)
			{
				if (File.Exists(path))
					File.Replace(path + ".new", path, path + ".old");
				else
					File.Move(path + ".new", path);
			}
		}
		catch (Exception exception)
		{
			DebugManager.LogException(exception);

			try
			{
				// Removes a partial temp file so it is not swapped in later.
				if (File.Exists(path + ".new")) File.Delete(path + ".new");
			}
			catch (Exception e)
			{
				DebugManager.LogException(e);
			}
		}
		finally
		{
			// Always runs, so a failed write still releases the path and wakes the writers waiting
			// for it.
			lock (_objectForSavingList)
			{
				_savingItems.Remove(path);
				System.Threading.Monitor.PulseAll(_objectForSavingList);
			}
		}
	}

	public void LoadGameConfig(Action callback = null)
	{
		_coroutineManager.StartCoroutine(LoadGameConfigCoroutine(callback));
	}

	private IEnumerator LoadGameConfigCoroutine(Action callback = null)
	{
		// Counts loads not yet reported back: incremented before each start and decremented in
		// each callback, so the wait below resumes only after all sixteen callbacks have run. A
		// callback may store null; the getters then create empty models.
		int coroutinesCount = 0;

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<LocalizationModel>("Localization.save", result =>
		{
			_localization = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		// Same file as above, loaded with ignoreSaved: true into the read-only default
		// localization.
		_coroutineManager.StartCoroutine(LoadAsync<LocalizationModel>("Localization.save", result =>
		{
			_defaultLocalization = result;
			coroutinesCount--;
		}, ignoreSaved: true));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<UserDataModel>("UserData.save", result =>
		{
			_userData = result;

			// A missing user data file plus a data path recorded by an earlier SaveUserData is
			// reported with both paths.
			if (result == null && !String.IsNullOrEmpty(UserPrefsManager.GetString(GameEnums.UserPrefsKeys.DataPath)))
			{
				AnalyticsManager.LogLostStreamingAssets(Application.persistentDataPath, UserPrefsManager.GetString(GameEnums.UserPrefsKeys.DataPath), "UserData.save");
			}

			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<VersionsModel>("Versions.save", result =>
		{
			_versions = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<ProgressImagesModel>("ProgressImages.save", result =>
		{
			_progressImages = result;
			// Runs right after the progress index arrives, so the index can be rebuilt from the
			// per-image files.
			CheckProgressImagesSaves();
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<MagicItemsModel>("MagicItems.save", result =>
		{
			_magicItems = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<ImagesModel>(ImagesModel.FileName, result =>
		{
			_images = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<CategoriesModel>("Categories.save", result =>
		{
			_categories = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<PaidItemsModel>("PaidItems.save", result =>
		{
			_paidItems = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<MusicsModel>("Musics.save", result =>
		{
			_musics = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<SettingsModel>("Settings.save", result =>
		{
			_settings = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<ServersModel>("Servers.save", result =>
		{
			_servers = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<OurGamesModel>("OurGames.save", result =>
		{
			_ourGames = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<EventsModel>("Events.save", result =>
		{
			_events = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<RemoteConfigModel>("RemoteConfig.save", result =>
		{
			_remoteConfig = result;
			coroutinesCount--;
		}));

		coroutinesCount++;

		_coroutineManager.StartCoroutine(LoadAsync<VersionsModel.ConfigModel>("Configs.save", result =>
		{
			_configs = result;
			coroutinesCount--;
		}));

		yield return new WaitUntil(() => coroutinesCount <= 0);

		callback.SafeInvoke();
	}

	/// <summary>
	/// Reads and deserializes on a pool thread while the coroutine polls for completion; the
	/// callback then runs on the coroutine's thread. It gets null when the file is missing, holds
	/// at most one byte, or fails to deserialize (the error is logged).
	/// </summary>
	private IEnumerator LoadFileAsync<T>(string localPath, Action<T> callback) where T : class
	{
		var result = (T)null;

		if (StorageManager.IsFileExists(localPath))
		{
			Task task = Task.Run(() =>
			{
				try
				{
					object locker = GetLocker(localPath);

					if (new FileInfo(localPath).Length > 1)
					{
						lock (locker)
						{
							using (var stream = File.Open(localPath, FileMode.Open))
							{
								var binaryFormatter = new BinaryFormatter();
								result = (T)binaryFormatter.Deserialize(stream);

								stream.Close();
							}
						}
					}
				}
				catch (Exception exception)
				{
					DebugManager.LogExceptionFormat(exception, "{0}\r\n{1}", localPath, exception.Message);
				}
				finally
				{
					RemoveLocker(localPath);
				}
			});

			// IsFaulted alone already implies IsCompleted.
			yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);
		}

		callback(result);
	}

	/// <summary>
	/// Reads fileName + ".save" from the saves_path folder; SaveProgressImage writes the same path.
	/// </summary>
	public void LoadProgressImage(string fileName, Action<ProgressImagesLocalModel.SavedImageModel> callback)
	{
		_coroutineManager.StartCoroutine(LoadAsync(fileName + ".save", callback, path: _gameConfig.GetGameConfigValue(GameEnums.GameConfigs.saves_path)));
	}

	public void SaveProgressImage(string fileName, ProgressImagesLocalModel.SavedImageModel image)
	{
		SaveObject(fileName + ".save", image, path: _gameConfig.GetGameConfigValue(GameEnums.GameConfigs.saves_path));
	}

	/// <summary>
	/// Rebuilds the global index when it has fewer entries than there are .save files. For example,
	/// five files against three entries replaces the index with an empty dictionary of capacity
	/// five, then adds each image as its load callback arrives. The catch covers only work done
	/// before those loads start.
	/// </summary>
	private void CheckProgressImagesSaves()
	{
		try
		{
			if (Directory.Exists(GetLocalPath("", _gameConfig.GetGameConfigValue(GameEnums.GameConfigs.saves_path))))
			{
				var info = new DirectoryInfo(GetLocalPath("", _gameConfig.GetGameConfigValue(GameEnums.GameConfigs.saves_path)));
				FileInfo[] fileInfos = info.GetFiles("*.save");
				if (fileInfos.Length > 0)
				{
					if (ProgressImages.ProgressImagesGlobal == null ||
					    ProgressImages.ProgressImagesGlobal.Images == null ||
					    ProgressImages.ProgressImagesGlobal.Images.Count < fileInfos.Length)
					{
						ProgressImages.ProgressImagesGlobal =
							new ProgressImagesGlobalModel {Images = new Dictionary<string, ProgressImagesGlobalModel.SavedImageModel>(fileInfos.Length)};
						foreach (FileInfo fileInfo in fileInfos)
						{
							string imageId = Path.GetFileNameWithoutExtension(fileInfo.FullName);
							LoadProgressImage(imageId, image =>
							{
								var savedImage = new ProgressImagesGlobalModel.SavedImageModel {Timestamp = image.Timestamp, Completed = image.Completed};
								ProgressImages.ProgressImagesGlobal.Images.Add(imageId, savedImage);
							});
						}
					}
				}
			}
		}
		catch (Exception exception)
		{
			DebugManager.LogException(exception);
		}
	}

	#endregion Saves & Loads

	#region Addition Methods

	/// <summary>
	/// Base folder: streaming assets when streamingPath is set, persistent data when checkOldFolder
	/// is false, otherwise the path stored in user prefs. The folder is created only in the default
	/// case. GetLocalPath("Settings.save") gives persistentDataPath/data/Settings.save, and an
	/// empty fileName gives the folder itself. Returns an empty string when the base is empty, and
	/// the save methods then skip the write.
	/// </summary>
	private static string GetLocalPath(string fileName, string path = "data", bool streamingPath = false, bool checkOldFolder = false)
	{
		string dataPath = UserPrefsManager.GetString(GameEnums.UserPrefsKeys.DataPath);

		if (streamingPath || !checkOldFolder)
		{
			dataPath = streamingPath ? Application.streamingAssetsPath : Application.persistentDataPath;
		}

		if (!String.IsNullOrEmpty(dataPath))
		{
			dataPath = Path.Combine(dataPath, path);

			if (!streamingPath && !checkOldFolder)
			{
				FileManager.CreateDirectory(dataPath);
			}

			return Path.Combine(dataPath, fileName);
		}

		return String.Empty;
	}

	/// <summary>
	/// Creates or fetches one shared lock object per path under the list lock, so concurrent reads
	/// of one path use the same object.
	/// </summary>
	private static object GetLocker(string path)
	{
		lock (_objectForFilesList)
		{
			if (!_filesInProgress.ContainsKey(path))
				_filesInProgress.Add(path, new object());

			return _filesInProgress[path];
		}
	}

	private static void RemoveLocker(string path)
	{
		lock (_objectForFilesList)
		{
			if (_filesInProgress.ContainsKey(path))
				_filesInProgress.Remove(path);
		}
	}

	#endregion

	/// <summary>
	/// Writes synchronously while the application is quitting so the files are complete before
	/// exit, and on the thread pool otherwise.
	/// </summary>
	public void LateDispose()
	{
		SaveProgressImages(!MonoBehaviourManager.IsApplicationQuit);
		SaveUserData(!MonoBehaviourManager.IsApplicationQuit);
	}
}
