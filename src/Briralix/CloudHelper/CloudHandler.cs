/*
 * Keeps per-image progress saves and low-quality screenshots matched between this device and a
 * cloud record store reached through an ISyncWrapper. When sync is on, Initialize starts a
 * coroutine that waits for a network, adds a GooglePlayWrapper and hands it GetRecords and
 * OnFinishJobs. When sync is off, it may show a reminder popup tracked in two user prefs values.
 * OnGetRecords takes the cloud list of record names with timestamps, and CheckSaveFiles and
 * CheckScreenshots compare it with local data: they upload what is newer here and read what is
 * newer there. The read and save callbacks return early once IsSyncEnable turns false, and the
 * shared state is IsSyncEnable, m_syncWrapper and _initCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Briralix.Polygon2d;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using Briralix.Localization;

namespace Briralix.CloudHelper
{
    public class CloudHandler : MonoBehaviour, IInitializable
    {
        [Inject] private readonly GameConfig _gameConfig;

        [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;

        [Inject] private readonly FileManager _fileManager;

        [Inject] private readonly StorageManager _storageManager;
        [Inject] private readonly CoroutineManager _coroutineManager;
        
        [Inject]
        private readonly NativePopupManager _nativePopupManager;

        [Inject]
        private readonly SignalBus _signalBus;

        /// <summary>
        /// OnGetRecords and the read and save callbacks check this switch. It is set from the
        /// stored setting in Initialize and from each SyncEnableToggleSignal after that.
        /// </summary>
        public bool IsSyncEnable;

        /// <summary>
        /// InitCoroutine creates this once, and nothing here resets it. DeleteRecord, GetRecords
        /// and the read and save helpers use it without a null check, so they depend on
        /// InitCoroutine having run.
        /// </summary>
        private ISyncWrapper m_syncWrapper;

        /// <summary>
        /// Initialize and OnSyncEnableToggle skip starting InitCoroutine while this holds a value.
        /// InitCoroutine sets it back to null at its end.
        /// </summary>
        private Coroutine _initCoroutine;

        /// <summary>
        /// This is the number of ticks per millisecond (10,000). Both sides' timestamps are divided
        /// by it, so comparisons work in whole milliseconds. Example: local 12,345,678 ticks
        /// becomes 1234 and cloud 12,360,000 becomes 1236; 1234 + 1 &lt; 1236, so the cloud copy
        /// counts as newer.
        /// </summary>
        private const long TimeStampFixer = System.TimeSpan.TicksPerMillisecond;

        /// <summary>
        /// It subscribes before choosing a branch. A later SyncEnableToggleSignal, including the
        /// one OnAcceptDialog fires, is then handled whichever branch runs now.
        /// </summary>
        public void Initialize()
        {
            IsSyncEnable = _runtimeGameConfig.Settings.SyncEnable;
            
            _signalBus.Subscribe<SyncEnableToggleSignal>(OnSyncEnableToggle);
            
            if (IsSyncEnable)
            {
                if (_initCoroutine == null)
                {
                    _initCoroutine = _coroutineManager.StartCoroutine(InitCoroutine());
                }
            }
            else
            {
                CheckDialog();
            }
        }
        
        /// <summary>
        /// Counts progress entries whose key differs from the CloudTestId config value, so that
        /// entry never counts toward the reminder thresholds. Returns 0 when the dictionary is
        /// null.
        /// </summary>
        private int GetCurrentImagesCount()
        {
            if (_runtimeGameConfig.ProgressImagesGlobal.Images != null)
            {
                return _runtimeGameConfig.ProgressImagesGlobal.Images.Count(i =>
                    !i.Key.Equals(_gameConfig.GetGameConfigValue(GameEnums.GameConfigs.CloudTestId)));
            }

            return 0;
        }
        
        /// <summary>
        /// The reminder runs only when RuntimeGameConfig.ImageItemKey is non-empty and
        /// cloud_sync_hint is not negative. That value becomes -1 once OnSyncEnableToggle turns
        /// sync on and -2 after the last dismissal. cloud_sync_hint_need_images holds the image
        /// count that triggers the popup, and 0 means no threshold has been set yet.
        /// </summary>
        private void CheckDialog()
        {
            if (!string.IsNullOrEmpty(RuntimeGameConfig.ImageItemKey) &&
                UserPrefsManager.GetInt(GameEnums.UserPrefsKeys.cloud_sync_hint) >= 0)
            {
                var lastImagesCount = UserPrefsManager.GetInt(GameEnums.UserPrefsKeys.cloud_sync_hint_need_images);
                // On the first visit both branches store the current count plus one, so the popup
                // waits for one more worked image. With 3 images the threshold becomes 4, and a
                // later Initialize call with 4 or more images shows it.
                if (lastImagesCount == 0)
                {
                    var newImagesCount = GetCurrentImagesCount();
                    if (newImagesCount == 0)
                    {
                        newImagesCount = 1;
                    }
                    else {
                        newImagesCount = newImagesCount + 1;
                    }

                    UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.cloud_sync_hint_need_images, newImagesCount);
                }
                else
                {
                    if (GetCurrentImagesCount() >= UserPrefsManager.GetInt(GameEnums.UserPrefsKeys.cloud_sync_hint_need_images))
                    {
                        ShowDialog();
                    }
                }
            }
        }
        
        private void ShowDialog()
        {
            // The NO button and the extra last argument both lead to OnDismissDialog, so either
            // path advances the reminder step.
            _nativePopupManager.ShowPopup(LocalizationKey.CLOUD_REMIND_TITLE, LocalizationKey.CLOUD_REMIND, new Dictionary<LocalizationKey, System.Action>
            {
                {LocalizationKey.YES_BTN_TOGGLE, OnAcceptDialog},
                {LocalizationKey.NO_BTN_TOGGLE, OnDismissDialog}
            },OnDismissDialog);
        }

        /// <summary>
        /// Stores the setting and fires the signal that OnSyncEnableToggle receives. That handler
        /// sets cloud_sync_hint to -1 and starts InitCoroutine when none is pending.
        /// </summary>
        private void OnAcceptDialog()
        {
            _runtimeGameConfig.Settings.SyncEnable = true;
            _signalBus.Fire(new SyncEnableToggleSignal(true));
        }

        /// <summary>
        /// The user can dismiss the reminder three times. At steps 0 and 1 the step advances and
        /// the threshold moves five images past the current count (7 images gives 12). A dismissal
        /// at step 2 stores -2, which fails CheckDialog's non-negative test.
        /// </summary>
        private void OnDismissDialog()
        {
            int currentStep = UserPrefsManager.GetInt(GameEnums.UserPrefsKeys.cloud_sync_hint);
            if (currentStep >= 0 && currentStep < 2)
            {
                UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.cloud_sync_hint, ++currentStep);
                
                var newImagesCount = GetCurrentImagesCount();
                UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.cloud_sync_hint_need_images, newImagesCount + 5);
            }
            else
            {
                UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.cloud_sync_hint, -2);
            }
        }
        
        public void DeleteRecord(string recordId)
        {
            DebugManager.LogFormat("DeleteRecord: {0}", recordId);
            // Uses m_syncWrapper without a check, so it needs a wrapper from InitCoroutine. The
            // result is only logged in OnDeleteRecord.
            m_syncWrapper.DeleteRecord(recordId, OnDeleteRecord);
        }

        private void OnDeleteRecord(string fileName, bool result)
        {
            DebugManager.LogFormat("OnDeleteRecord: {0} - {1}", fileName, result);
        }
        
        public void DeleteAllRecords()
        {
            // Unlike DeleteRecord, this checks for a wrapper first and only logs a warning when
            // InitCoroutine has not created one.
            if (m_syncWrapper != null)
            {
                DebugManager.Log("DeleteAllRecords");
                m_syncWrapper.DeleteAllRecords();
            }
            else
            {
                DebugManager.LogWarningFormat("m_syncWrapper: {0}", m_syncWrapper);
            }
        }

        /// <summary>
        /// Enabling resets cloud_sync_hint to -1 and starts InitCoroutine only when none is
        /// pending; that call reinitializes an existing wrapper rather than adding a second one.
        /// Disabling keeps the wrapper but fires SyncFinishSignal. The IsSyncEnable checks in the
        /// callbacks then drop any results still arriving.
        /// </summary>
        private void OnSyncEnableToggle(SyncEnableToggleSignal signal)
        {
            IsSyncEnable = signal.IsEnable;
            if (IsSyncEnable)
            {
                if (_initCoroutine == null)
                {
                    UserPrefsManager.SetInt(GameEnums.UserPrefsKeys.cloud_sync_hint, -1);
                    _initCoroutine = _coroutineManager.StartCoroutine(InitCoroutine());
                }
            }
            else
            {
                _signalBus.Fire<SyncFinishSignal>();
            }
        }
        
        /// <summary>
        /// Polls Application.internetReachability every 5 seconds until any network is reported. It
        /// then adds the GooglePlayWrapper component if none exists and initializes it with
        /// GetRecords and OnFinishJobs as callbacks before ending.
        /// </summary>
        private IEnumerator InitCoroutine()
        {
            while (true)
            {
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    if (m_syncWrapper == null)
                    {
                        m_syncWrapper = gameObject.AddComponent<GooglePlayWrapper>();
                    }

                    if (m_syncWrapper != null)
                    {
                        m_syncWrapper.Initialize(GetRecords, OnFinishJobs);
                    }
                    break;
                }
                
                yield return new WaitForSeconds(5f);
            }

            _initCoroutine = null;
        }

        /// <summary>
        /// The wrapper gets this callback in InitCoroutine. It asks for the full record list, which
        /// arrives in OnGetRecords.
        /// </summary>
        public void GetRecords()
        {
            m_syncWrapper.GetAllRecords(OnGetRecords);
        }
        
        /// <summary>
        /// Record names map to cloud timestamps. Progress records end in ".save", and screenshot
        /// records are matched by the ".file" suffix or by the screenshot name itself. A null list
        /// does nothing and fires no signal.
        /// </summary>
        public void OnGetRecords(Dictionary<string, System.TimeSpan> items)
        {
            if (!IsSyncEnable)
                return;

            if (items != null)
            {
                DebugManager.LogFormat("AllRecords: {0}", string.Join(",", items.Keys));

                bool fireAction = false;
                // Each call sits on the left of ||, so both checks always run. SyncStartSignal
                // fires if either of them queued a read from the cloud.
                fireAction = CheckSaveFiles(items) || fireAction;
                fireAction = CheckScreenshots(items) || fireAction;
                
                if (fireAction)
                {
                    _signalBus.Fire<SyncStartSignal>();
                }
            }
        }

        /// <summary>
        /// First uploads every local progress entry that has no "&lt;key&gt;.save" record. Then it
        /// walks each cloud ".save" record: images not worked on locally are read. Worked-on images
        /// are compared in milliseconds with 1 ms of slack, reading when the cloud is newer and
        /// uploading when the local copy is newer. Returns true if any read was queued.
        /// </summary>
        private bool CheckSaveFiles(Dictionary<string, System.TimeSpan> items)
        {
            var fireAction = false;
            
            //Для каждой работы есть сейв в истории?
            if (_runtimeGameConfig.ProgressImagesGlobal.Images != null)
            {
                List<KeyValuePair<string, ProgressImagesGlobalModel.SavedImageModel>> localSaveFiles = 
                    _runtimeGameConfig.ProgressImagesGlobal.Images.Where(i => !items.ContainsKey(i.Key + ".save")).ToList();

                foreach (var localFile in localSaveFiles)
                {
                    SaveProgress(localFile.Key);
                }
            }

            //Список работ, у которых есть сейвы
            List<KeyValuePair<string, System.TimeSpan>> cloudSaveFiles =
                items.Where(i => i.Key.EndsWith(".save")).ToList();

            foreach (var cloudFile in cloudSaveFiles)
            {
                // GetImageId keeps only the first run of digits, so a record name such as 123.save
                // yields 123. This id keys both the progress dictionary and the image catalog.
                string key = GetImageId(cloudFile.Key);
                if (_runtimeGameConfig.IsImageWorkedOn(key))
                {
                    //Для тестов
                    var localTimeStamp = _runtimeGameConfig.ProgressImagesGlobal.Images[key].Timestamp;
                    // The cloud ticks come from the TimeSpan that SaveProgress built from
                    // progress.Timestamp, so both values share one unit before the division.
                    var cloudTimeStamp = cloudFile.Value.Ticks;
                    DebugManager.LogFormat("{0} Ticks: {1} / {2}", key, localTimeStamp, cloudTimeStamp);
                    localTimeStamp = localTimeStamp / TimeStampFixer;
                    cloudTimeStamp = cloudTimeStamp / TimeStampFixer;

                    // A difference of 0 or 1 ms counts as equal, and nothing is sent either way;
                    // it takes 2 ms or more to trigger a read or an upload.
                    if (localTimeStamp + 1 < cloudTimeStamp)
                    {
                        fireAction = true;
                        ReadProgress(cloudFile.Key);
                    }
                    else if (localTimeStamp - 1 > cloudTimeStamp)
                    {
                        SaveProgress(key);
                    }
                }
                else
                {
                    fireAction = true;
                    ReadProgress(cloudFile.Key);
                }
            }
            
            return fireAction;
        }

        /// <summary>
        /// Runs two passes. The first uploads LOW screenshots of worked-on images that have no
        /// record under the screenshot name. The second walks ".file" records: it reads those
        /// missing locally or newer in the cloud, and uploads where the local file is newer.
        /// Returns true if any read was queued.
        /// </summary>
        private bool CheckScreenshots(Dictionary<string, System.TimeSpan> items)
        {
            var fireAction = false;
            
            //Ищём картинки, у которых нет записи в клауд
            List<KeyValuePair<string, ImageModel>> localFilesWithNoCloud =
                _runtimeGameConfig.Images.Images.Where(i => _runtimeGameConfig.IsImageWorkedOn(i.Key)
                                                            && i.Value.ContainsScreenshot(GameEnums.DevicePower.LOW)
                                                            && !items.ContainsKey(
                                                                i.Value.GetScreenshot(GameEnums.DevicePower.LOW)))
                    .ToList();
            foreach (var localFile in localFilesWithNoCloud)
            {
                // Before upload, a file must pass the file manager check and exist on disk under
                // persistentDataPath plus the screenshot path. If the FileInfo constructor throws,
                // for example on an invalid path, the error is logged and the file is skipped.
                if (_fileManager.CheckUserScreenshot(localFile.Value.GetScreenshot(GameEnums.DevicePower.LOW)))
                {
                    FileInfo fileInfo = null;
                    try
                    {
                        fileInfo = new FileInfo(
                            Path.Combine(Application.persistentDataPath, _gameConfig.GetScreenshotPath(true),
                                localFile.Value.GetScreenshot(GameEnums.DevicePower.LOW)));
                    }
                    catch (System.Exception ex)
                    {
                        DebugManager.LogException(ex);
                    }

                    if (fileInfo != null && fileInfo.Exists)
                    {
                        // The upload is stamped with the file's last write time in UTC ticks; this
                        // is the value the second pass later compares.
                        long localLastTime = GetLastWriteTime(fileInfo);
                        SaveScreenshot(localFile.Value.GetScreenshot(GameEnums.DevicePower.LOW),
                            localLastTime);
                    }
                }
            }
            
            //Ищем записи, у которых нет картинки
            List<KeyValuePair<string, System.TimeSpan>> cloudFilesWithNoLocal =
                items.Where(i => i.Key.EndsWith(".file")).ToList();

            foreach (var cloudFile in cloudFilesWithNoLocal)
            {
                string key = GetImageId(cloudFile.Key);
                // Records whose id is not in the image catalog, or whose image has an empty LOW
                // screenshot name, are ignored.
                if (_runtimeGameConfig.IsImageContains(key))
                {
                    var imageModel = _runtimeGameConfig.Images.GetImage(key);
                    if (!string.IsNullOrEmpty(imageModel.GetScreenshot(GameEnums.DevicePower.LOW)))
                    {
                        if (!_fileManager.CheckUserScreenshot(
                            imageModel.GetScreenshot(GameEnums.DevicePower.LOW)))
                        {
                            fireAction = true;
                            ReadScreenshot(imageModel.GetScreenshot(GameEnums.DevicePower.LOW));
                        }
                        else
                        {
                            FileInfo fileInfo = null;
                            try
                            {
                                fileInfo = new FileInfo(
                                    Path.Combine(Application.persistentDataPath,
                                        _gameConfig.GetScreenshotPath(true),
                                        imageModel.GetScreenshot(GameEnums.DevicePower.LOW)));
                            }
                            catch (System.Exception ex)
                            {
                                DebugManager.LogException(ex);
                            }

                            if (fileInfo != null && fileInfo.Exists)
                            {
                                // SaveScreenshot sends the undivided localLastTime, while only the
                                // divided copies are compared. The same 1 ms slack as in
                                // CheckSaveFiles applies.
                                long localLastTime = GetLastWriteTime(fileInfo);
                                var cloudLastTime = cloudFile.Value.Ticks;

                                DebugManager.LogFormat("{0} Ticks: {1} / {2}",
                                    imageModel.GetScreenshot(GameEnums.DevicePower.LOW), localLastTime,
                                    cloudFile.Value.Ticks);
                                long localLastTimeFixed = localLastTime / TimeStampFixer;
                                cloudLastTime = cloudLastTime / TimeStampFixer;

                                if (localLastTimeFixed - 1 > cloudLastTime)
                                {
                                    SaveScreenshot(imageModel.GetScreenshot(GameEnums.DevicePower.LOW),
                                        localLastTime);
                                }
                                else if (localLastTimeFixed + 1 < cloudLastTime)
                                {
                                    fireAction = true;
                                    ReadScreenshot(imageModel.GetScreenshot(GameEnums.DevicePower.LOW));
                                }
                            }
                        }
                    }
                }
            }
            
            
            return fireAction;
        }

        private void ReadProgress(string key)
        {
            DebugManager.LogFormat("ReadProgress: {0}", key);
            // The key is the full record name, such as one ending in ".save", and the result goes
            // to OnReadProgress.
            m_syncWrapper.ReadRecord(key, OnReadProgress);
        }
        private void OnReadProgress(string fileName, System.TimeSpan timeSpan, byte[] data)
        {
            if (!IsSyncEnable)
                return;
            
            // Empty data, or data that fails deserialization (returning null), changes nothing and
            // only reaches the final log line.
            if (data != null && data.Length > 0)
            {
                ProgressImagesLocalModel.SavedImageModel savedImageModel = null;
                try
                {
                    savedImageModel = DeserializeData<ProgressImagesLocalModel.SavedImageModel>(data);
                }
                catch (System.Exception ex)
                {
                    DebugManager.LogException(ex);
                }

                if (savedImageModel != null)
                {
                    string key = GetImageId(fileName);

                    // This flag is passed to ProgressImageUpdateSignal. It is true when the image
                    // was not yet worked on and false when it was, even if its entry gets
                    // replaced.
                    bool updateGlobalModel = true;
                    if (_runtimeGameConfig.IsImageWorkedOn(key))
                    {
                       updateGlobalModel = false;

                        // Only a strictly greater cloud Timestamp replaces the global entry; an
                        // equal or older one leaves it as it is.
                        if (_runtimeGameConfig.ProgressImagesGlobal.Images[key].Timestamp <
                            savedImageModel.Timestamp)
                        {
                            ProgressImagesGlobalModel.SavedImageModel imageLocalModel =
                                new ProgressImagesGlobalModel.SavedImageModel()
                                {
                                    Timestamp = savedImageModel.Timestamp,
                                    Completed = savedImageModel.Completed
                                };
                            _runtimeGameConfig.ProgressImagesGlobal.Images[key] = imageLocalModel;
                        }
                    }
                    else
                    {
                        // For an image not yet worked on, the dictionary is created if it is null
                        // and the entry is added.
                        if (_runtimeGameConfig.ProgressImagesGlobal.Images == null)
                        {
                            _runtimeGameConfig.ProgressImagesGlobal.Images =
                                new Dictionary<string, ProgressImagesGlobalModel.SavedImageModel>();
                        }

                        ProgressImagesGlobalModel.SavedImageModel imageLocalModel =
                            new ProgressImagesGlobalModel.SavedImageModel()
                            {
                                Timestamp = savedImageModel.Timestamp,
                                Completed = savedImageModel.Completed
                            };
                        _runtimeGameConfig.ProgressImagesGlobal.Images[key] = imageLocalModel;
                    }

                    // For catalog images, a downloaded save clears Premium on a daily image.
                    // Otherwise it unlocks a bonus image that is not already manually unlocked,
                    // and fires CheckUnlockedImageSignal when UnlockImage reports success.
                    if (_runtimeGameConfig.IsImageContains(key))
                    {
                        if (_runtimeGameConfig.DailyImages.ContainsKey(key))
                        {
                            if (_runtimeGameConfig.DailyImages[key].Premium)
                            {
                                _runtimeGameConfig.DailyImages[key].Premium = false;
                            }
                        }
                        else
                        {
                            if (_runtimeGameConfig.IsImageBonus(key) &&
                                !_runtimeGameConfig.IsManualUnlocked(key))
                            {
                                if (_runtimeGameConfig.UnlockImage(key, "cloud", true))
                                {
                                    DebugManager.LogFormat("OnSync bonus image: {0}", key);

                                    _signalBus.Fire<CheckUnlockedImageSignal>();
                                }
                            }
                        }
                    }
                    
                    // Every path that reaches this line stores the record locally under its full
                    // record name, including when the global entry was kept.
                    _runtimeGameConfig.SaveProgressImage(fileName, savedImageModel);

                    _signalBus.TryFire(new ProgressImageUpdateSignal(key, updateGlobalModel));
                }
            }

            DebugManager.LogFormat("OnReadProgress: {0}", fileName);
        }

        /// <summary>
        /// Loads the local progress for the id and uploads it as "&lt;key&gt;.save". The record is
        /// stamped with progress.Timestamp as TimeSpan ticks so that CheckSaveFiles can compare it
        /// later. A null load is logged and nothing is sent.
        /// </summary>
        private void SaveProgress(string key)
        {
            _runtimeGameConfig.LoadProgressImage(key, progress =>
            {
                if (progress != null)
                {
                    m_syncWrapper.SaveRecord(key + ".save", SerializeData(progress),
                        System.TimeSpan.FromTicks(progress.Timestamp), OnSaveProgress);
                }
                else
                {
                    DebugManager.LogErrorFormat("ERROR LoadProgressImage: {0}", key);
                }
            });

            DebugManager.LogFormat("SaveProgress: {0}", key);
        }

        private void OnSaveProgress(string fileName, bool result)
        {
            if (!IsSyncEnable)
                return;
            
            DebugManager.LogFormat("OnSaveProgress: {0} - {1}", fileName, result);
        }

        private void ReadScreenshot(string key)
        {
            DebugManager.LogFormat("ReadScreenshot: {0}", key);
            m_syncWrapper.ReadRecord(key, OnReadScreenshot);
        }

        private void OnReadScreenshot(string fileName, System.TimeSpan timeStamp, byte[] data)
        {
            // Results that arrive after sync was switched off are discarded before any file is
            // written.
            if (!IsSyncEnable)
                return;
            
            if (data != null && data.Length > 0)
            {
                // In the write callback, the file's modified time is set to the cloud ticks and
                // the HIGHT and MEDIUM screenshots of the same image are deleted. Then
                // ScreenshotImageUpdateSignal fires with the image id.
                _fileManager.SaveScreenshot(fileName, ref data, (path) =>
                {
                    SetLastWriteTime(path, timeStamp.Ticks);
                    var key = GetImageId(fileName);
                    if (_runtimeGameConfig.IsImageContains(key))
                    {
                        var imageModel = _runtimeGameConfig.Images.GetImage(key);
                        if (imageModel != null)
                        {
                            _fileManager.DeleteScreenshot(imageModel.GetScreenshot(GameEnums.DevicePower.HIGHT));
                            _fileManager.DeleteScreenshot(imageModel.GetScreenshot(GameEnums.DevicePower.MEDIUM));
                        }
                    }
                    _signalBus.TryFire(new ScreenshotImageUpdateSignal(GetImageId(fileName)));
                });
            }

            DebugManager.LogFormat("OnReadScreenshot: {0}", fileName);
        }

        /// <summary>
        /// timeSpan is the local file's write time in ticks. The file bytes come from the storage
        /// manager at Preview priority, and a null or empty result is logged instead of uploaded.
        /// </summary>
        private void SaveScreenshot(string fileName, long timeSpan)
        {
            _storageManager.GetFile(GameEnums.FileDownloadPriority.Preview,
                _gameConfig.GetScreenshotPath(true),
                fileName, false,
                result =>
                { 
                    if (result != null && result.Length > 0)
                    {
                        m_syncWrapper.SaveRecord(fileName, result, System.TimeSpan.FromTicks(timeSpan),
                            OnSaveScreenshot);
                    }
                    else
                    {
                        DebugManager.LogErrorFormat("ERROR Screenshot: {0}", fileName);
                    }
                });

            DebugManager.LogFormat("SaveScreenshot: {0}", fileName);
        }

        private void OnSaveScreenshot(string fileName, bool result)
        {
            if (!IsSyncEnable)
                return;
            
            DebugManager.LogFormat("OnSaveScreenshot: {0} - {1}", fileName, result);
        }

        /// <summary>
        /// The wrapper gets this callback in InitCoroutine. It signals the end of syncing, then
        /// asks RuntimeGameConfig to check its progress saves.
        /// </summary>
        private void OnFinishJobs()
        {
            _signalBus.Fire<SyncFinishSignal>();
            _runtimeGameConfig.CheckProgressImagesSaves();
        }

        /// <summary>
        /// Unity calls this on pause and resume. The state reaches the wrapper only while sync is
        /// on and a wrapper exists.
        /// </summary>
        public void OnApplicationPause(bool pause)
        {
            if(IsSyncEnable && m_syncWrapper != null)
                m_syncWrapper.ApplicationInBackground(pause);
        }

        /// <summary>
        /// Returns UTC ticks of 100 ns each, the same unit as the cloud TimeSpan values.
        /// </summary>
        private static long GetLastWriteTime(FileInfo fileInfo)
        {
            return fileInfo.LastWriteTimeUtc.Ticks;
        }

        /// <summary>
        /// Sets the file's modified time through a static Java method named by class and passes the
        /// .NET ticks unchanged. Any exception is logged and ignored.
        /// </summary>
        private static void SetLastWriteTime(string path, long ticks)
        {
            try
            {
                DebugManager.LogFormat("SetLastWriteTimeUtc: {0} - {1}", path, ticks);

                AndroidJavaClass fileTools = new AndroidJavaClass("com.briralix.tools.FileTools");

                fileTools.CallStatic("setLastModifiedTime", path, ticks);
            }
            catch (System.Exception exception)
            {
                DebugManager.LogException(exception);
            }
        }


        /// <summary>
        /// Returns the first run of digits, so "img12_3.file" gives "12", and a name with no digits
        /// gives an empty string.
        /// </summary>
        private static string GetImageId(string fileName)
        {
            return System.Text.RegularExpressions.Regex.Match(fileName, @"\d+").Value;
        }

        /// <summary>
        /// Writes obj with BinaryFormatter. Returns null for a null obj, or when serialization
        /// throws, after logging the error.
        /// </summary>
        private static byte[] SerializeData(object obj)
        {
            byte[] bytes = null;
            if (obj != null)
            {
                try
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter =
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        binaryFormatter.Serialize(memoryStream, obj);
                        bytes = memoryStream.ToArray();

                        memoryStream.Close();
                    }
                }
                catch (System.Exception ex)
                {
                    DebugManager.LogException(ex);
                }
            }

            return bytes;
        }

        /// <summary>
        /// Returns null when reading throws, including when ModelBinder rejects a type. The binder
        /// is built around T's assembly.
        /// </summary>
        private static T DeserializeData<T>(byte[] data) where T : class 
        {
            T model = default(T);

            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter =
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                binaryFormatter.Binder = new ModelBinder(typeof(T).Assembly);
                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    model = (T)binaryFormatter.Deserialize(memoryStream);

                    memoryStream.Close();
                }
            }
            catch (System.Exception ex)
            {
                DebugManager.LogException(ex);
            }

            return model;
        }

        /// <summary>
        /// Limits which types BinaryFormatter may create while reading. BindToType throws
        /// SerializationException for any type that cannot be resolved or fails IsAllowed.
        /// </summary>
        private sealed class ModelBinder : System.Runtime.Serialization.SerializationBinder
        {
            private readonly System.Reflection.Assembly _modelAssembly;

            public ModelBinder(System.Reflection.Assembly modelAssembly)
            {
                _modelAssembly = modelAssembly;
            }

            public override System.Type BindToType(string assemblyName, string typeName)
            {
                var type = System.Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type and generics by every type argument,
            /// recursively. Primitives, enums, string, decimal, DateTime and TimeSpan always pass.
            /// Generic types must come from the model assembly or from System.Collections.Generic
            /// in the core library, and every other type must come from the model assembly.
            /// Example: Dictionary&lt;string, int&gt; passes, while a non-generic type from another
            /// assembly fails.
            /// </summary>
            private bool IsAllowed(System.Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                    type == typeof(System.DateTime) || type == typeof(System.TimeSpan))
                    return true;
                if (type.IsGenericType)
                    return (type.Assembly == _modelAssembly ||
                            (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic"))
                           && type.GetGenericArguments().All(IsAllowed);
                return type.Assembly == _modelAssembly;
            }
        }
    }
}
