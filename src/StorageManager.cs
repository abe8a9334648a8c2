/*
 * Resolves a file by first trying the copy bundled under streamingAssetsPath, then a copy cached
 * under persistentDataPath, and finally a server download. Downloads go into per-priority queues,
 * and LoadNextFile runs at most DownloadQueueCount of them at once, always taking from the
 * non-empty queue with the lowest priority value. Each finished download frees its slot and starts
 * the next one. Downloaded data is decompressed and written to the cache on worker threads while
 * the calling coroutine waits with WaitUntil. All coroutines run on the injected CoroutineManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Zenject;

public class StorageManager
{
    [Inject] private readonly GameConfig _gameConfig;
    [Inject] private readonly CoroutineManager _coroutineManager;
    [Inject] private readonly DatabaseManager _databaseManager;

    /// <summary>
    /// Holds one FIFO queue per priority, created on first use. Emptied queues stay in the map and
    /// LoadNextFile skips them.
    /// </summary>
    private readonly Dictionary<GameEnums.FileDownloadPriority, Queue<DownloadFileInfo>> _downloadQueue =
        new Dictionary<GameEnums.FileDownloadPriority, Queue<DownloadFileInfo>>();

    /// <summary>
    /// Counts downloads that have started and not finished. LoadNextFile raises it, and
    /// LoadNextFile(true) lowers it when a download coroutine ends.
    /// </summary>
    private int _currentDownloadFiles;

    #region Public methods

    /// <summary>
    /// The callback receives the bytes from the first source that yields data. It must be non-null,
    /// because the bundled branch calls it directly.
    /// </summary>
    public void GetFile(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed,
        Action<byte[]> callback)
    {
        _coroutineManager.StartCoroutine(GetFileCoroutine(priority, path, fileName, compressed, callback));
    }

    /// <summary>
    /// Uses the same lookup order as GetFile but yields an AudioClip. A downloaded clip is always
    /// read back from the cached file rather than built from the downloaded bytes.
    /// </summary>
    public void GetAudioFile(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed,
        Action<AudioClip> callback = null)
    {
        _coroutineManager.StartCoroutine(GetAudioFileCoroutine(priority, path, fileName, compressed, callback));
    }

    public void CacheFile(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed)
    {
        _coroutineManager.StartCoroutine(CacheFileCoroutine(priority, path, fileName, compressed));
    }

    private static string GetLocalPath(string path, string fileName)
    {
        return Path.Combine(path, fileName);
    }

    public static bool IsFileExists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// Loads an AssetBundle from memory and instantiates its first asset as a GameObject at
    /// position, with no rotation, under parent. By default every loaded bundle is unloaded first,
    /// together with objects loaded from it, so a bundle can be loaded again without conflicting
    /// with one already in memory. Pass false for unloadedAllAssetBundles to keep them.
    /// </summary>
    public static IEnumerator CreateObjectFromFile(byte[] bytes, Transform parent = null, Vector2 position = default,
        Action<GameObject> callback = null, bool unloadedAllAssetBundles = true)
    {
        if (bytes != null && bytes.Length > 0)
        {
            if (unloadedAllAssetBundles)
            {
                AssetBundle.UnloadAllAssetBundles(true);
            }

            var bundle = AssetBundle.LoadFromMemoryAsync(bytes);
            yield return bundle;

            if (bundle != null && bundle.assetBundle != null)
            {
                // Only the first name returned by GetAllAssetNames is loaded; any other assets in
                // the bundle are ignored.
                var assetLoadRequest = bundle.assetBundle.LoadAssetAsync<GameObject>(bundle.assetBundle.GetAllAssetNames()[0]);
                yield return assetLoadRequest;

                if (assetLoadRequest != null && assetLoadRequest.asset != null)
                {
                    var obj = UnityEngine.Object.Instantiate(assetLoadRequest.asset as GameObject, position, Quaternion.identity, parent);
                    // Unload(false) frees the bundle data but keeps the instantiated object and
                    // its loaded assets alive.
                    bundle.assetBundle.Unload(false);
                    callback.SafeInvoke(obj);
                    yield break;
                }
            }
        }

        // Reached on empty input, a failed bundle load or a missing asset; the callback then gets
        // null.
        DebugManager.LogError("Failed CreateObjectFromFile");
        callback.SafeInvoke(null);
    }

    #endregion

    #region Download management

    /// <summary>
    /// Carries what a queued download needs: the directory to create, the server file name, the
    /// cache path to write, whether to decompress, whether to wait for the write, and the callback.
    /// </summary>
    private struct DownloadFileInfo
    {
        public string directory;
        public string fileName;
        public string localFile;
        public bool compressed;
        public bool waitSaving;
        public Action<byte[]> callback;
    }

    private void LoadFileFromStorage(GameEnums.FileDownloadPriority priority, string directory, string fileName,
        string localFile, bool compressed, bool waitSaving, Action<byte[]> callback = null)
    {
        var fileInfo = new DownloadFileInfo()
        {
            directory = directory, 
            fileName = fileName,
            localFile = localFile,
            compressed = compressed,
            waitSaving = waitSaving,
            callback = callback
        };

        if (!_downloadQueue.ContainsKey(priority))
        {
            _downloadQueue.Add(priority, new Queue<DownloadFileInfo>());
        }

        _downloadQueue[priority].Enqueue(fileInfo);
        // Each enqueue tries to start a download at once. If all slots are busy, the entry waits
        // until a running download calls LoadNextFile(true).
        LoadNextFile();
    }

    private void LoadNextFile(bool decrement = false)
    {
        if (decrement)
        {
            _currentDownloadFiles--;
        }

        // Example: with DownloadQueueCount 2 and two downloads running, a third request stays
        // queued. When one download finishes, the counter drops to 1 and the third one starts.
        if (_currentDownloadFiles < _gameConfig.DownloadQueueCount)
        {
            var notEmptyQueueList = _downloadQueue.Where(d => d.Value.Count > 0).ToArray();
            if (notEmptyQueueList.Any())
            {
                // The smallest enum key among non-empty queues wins. For example, with entries
                // under keys 0 and 2, key 0 is served first. Within one key, order is first in,
                // first out.
                var queueWithHighestPriority = notEmptyQueueList
                    .First(q => q.Key == notEmptyQueueList.Min(d => d.Key));
                
                var fileInfo = queueWithHighestPriority.Value.Dequeue();
                // The counter must rise before StartCoroutine. When the device is offline, the
                // coroutine runs to its end synchronously and calls LoadNextFile(true), and that
                // decrement has to balance this increment.
                _currentDownloadFiles++;

                _coroutineManager.StartCoroutine(LoadFileFromStorageCoroutine(fileInfo));
            }
        }
    }

    private IEnumerator LoadFileFromStorageCoroutine(DownloadFileInfo fileInfo)
    {
        byte[] bytes = null;

        // When offline, nothing is fetched: the callback gets null straight away and the slot is
        // freed.
        if (InternetManager.CheckInternetConnection())
        {
            // The directory is created before the worker thread writes localFile into it.
            FileManager.CreateDirectory(fileInfo.directory);

            // Each pass asks the current server. An empty answer, or a failed decompress or write,
            // asks DatabaseManager to switch servers and retries. The loop ends on success or when
            // ChangeServer reports false.
            while (true)
            {
                // The URL is rebuilt from RuntimeGameConfig.Server on every pass, so a server
                // change takes effect on the retry. The value 30 is passed as the last argument.
                yield return _coroutineManager.StartCoroutine(
                    NetworkManager.GetFileRequestCoroutine(
                        RuntimeGameConfig.Server + _gameConfig.ServerApi + fileInfo.fileName,
                        result => bytes = result,
                        30));

                var checkNewServer = bytes == null || bytes.Length == 0;

                if (bytes != null && bytes.Length > 0)
                {
                    // Decompression and the file write run on the thread pool, which keeps this
                    // blocking work off Unity's main thread.
                    var task = Task.Run(() =>
                    {
                        try
                        {
                            if (fileInfo.compressed)
                            {
                                // The decompressed result replaces bytes, so the callback and the
                                // cached file both get uncompressed data. This is why cached
                                // copies are later read with compressed set to false.
                                bytes = CLZF2.Decompress(bytes);
                            }

                            if (bytes != null && bytes.Length > 0)
                            {
                                // The write is a separate task. Without waitSaving, the outer task
                                // can finish before localFile is fully written.
                                var taskIO = Task.Run(() => File.WriteAllBytes(fileInfo.localFile, bytes));

                                // Audio requests set waitSaving because their callback reopens
                                // localFile from disk.
                                if (fileInfo.waitSaving)
                                {
                                    taskIO.Wait();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            DebugManager.LogException(e);
                            // Rethrowing leaves the task faulted so the coroutine below can react.
                            throw;
                        }
                    });

                    // WaitUntil checks once per frame; IsCompleted is also true for faulted tasks.
                    yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

                    if (task.IsFaulted)
                    {
                        DebugManager.LogException(task.Exception);
                        // The data is dropped, and a server change is requested just as for an
                        // empty response.
                        bytes = null;
                        checkNewServer = true;
                    }
                    else
                    {
                        break;
                    }
                }

                if (checkNewServer)
                {
                    var changeServer = false;
                    // ChangeServer reports a flag through its callback. False ends the loop, and
                    // the callback then receives whatever bytes holds.
                    yield return _coroutineManager.StartCoroutine(
                        _databaseManager.ChangeServer(result => changeServer = result));
                    if (!changeServer)
                    {
                        break;
                    }
                }
            }
        }

        // Reached after the loop ends and also when offline. LoadNextFile(true) then frees this
        // slot and may start the next queued file.
        fileInfo.callback?.Invoke(bytes);
        LoadNextFile(true);
    }

    #endregion

    #region Local

    private static IEnumerator GetLocalFileCoroutine(string path, string fileName, bool compressed, Action<byte[]> callback = null,
        Action badCallback = null)
    {
        var localPath = GetLocalPath(path, fileName);

        using (var www = new WWW("file://" + localPath))
        {
            yield return new WaitUntil(() => www.isDone);

            var bytes = www.bytes;
            var task = Task.Run(() =>
            {
                if (compressed)
                {
                    bytes = CLZF2.Decompress(bytes);
                }
            });

            yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

            if (task.IsFaulted)
            {
                DebugManager.LogException(task.Exception);
                badCallback?.Invoke();
            }
            else
            {
                callback?.Invoke(bytes);
            }
        }
    }

    private void GetLocalAudioFile(string path, string fileName, Action<AudioClip> callback = null,
        Action badCallback = null)
    {
        _coroutineManager.StartCoroutine(GetLocalAudioFileCoroutine(path, fileName, callback, badCallback));
    }

    private IEnumerator GetLocalAudioFileCoroutine(string path, string fileName, Action<AudioClip> callback = null,
        Action badCallback = null)
    {
        var localPath = GetLocalPath(path, fileName);

        using (var www = new WWW("file://" + localPath))
        {
            yield return new WaitUntil(() => www.isDone);
            // GetAudioClip(true, true) asks for a 3D, streamed clip; a null clip selects
            // badCallback instead of callback.
            var clip = www.GetAudioClip(true, true);

            if (clip != null)
            {
                callback?.Invoke(clip);
            }
            else
            {
                badCallback?.Invoke();
            }
        }
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Example: for path P and file F, it first reads streamingAssetsPath/P/F. If that gives null
    /// or empty data, it checks persistentDataPath/P/F and reads that file if present, or queues a
    /// download into it otherwise.
    /// </summary>
    private IEnumerator GetFileCoroutine(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed,
        Action<byte[]> callback)
    {
        var directory = Path.Combine(Application.streamingAssetsPath, path);
        var localFile = GetLocalPath(directory, fileName);
        byte[] bytes = null;

        yield return _coroutineManager.StartCoroutine(GetLocalFileCoroutine(string.Empty, localFile, compressed, result => bytes = result));

        if (bytes != null && bytes.Length > 0) //Bundled in apk asset
        {
            callback(bytes);
        }
        else
        {
            directory = Path.Combine(Application.persistentDataPath, path);
            localFile = GetLocalPath(directory, fileName);

            if (!IsFileExists(Path.Combine(directory, fileName)))
            {
                LoadFileFromStorage(priority, directory, fileName, localFile, compressed, false, callback.Invoke);
            }
            else
            {
                // The cached copy was saved already decompressed, so it is read with compressed
                // false. If reading faults, the file is queued for download again.
                _coroutineManager.StartCoroutine(GetLocalFileCoroutine(
                    _gameConfig.FilePrefix,
                    localFile,
                    false,
                    callback,
                    () => LoadFileFromStorage(
                        priority,
                        directory,
                        fileName,
                        localFile,
                        compressed,
                        false,
                        callback.Invoke)));
            }
        }
    }

    private IEnumerator GetAudioFileCoroutine(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed,
        Action<AudioClip> callback)
    {
        var directory = Path.Combine(Application.streamingAssetsPath, path);
        var localFile = GetLocalPath(directory, fileName);
        AudioClip clip = null;

        yield return _coroutineManager.StartCoroutine(
            GetLocalAudioFileCoroutine(string.Empty, localFile, result => clip = result));

        if (clip != null) //Bundled in apk asset
        {
            callback?.Invoke(clip);
        }
        else
        {
            directory = Path.Combine(Application.persistentDataPath, path);
            localFile = GetLocalPath(directory, fileName);

            if (!IsFileExists(Path.Combine(directory, fileName)))
            {
                // Once the download has been written, the clip is loaded from the cached file. The
                // downloaded bytes passed to this lambda are not used.
                LoadFileFromStorage(priority, directory, fileName, localFile, compressed, true,
                    bytes => GetLocalAudioFile(_gameConfig.FilePrefix, localFile, callback));
            }
            else
            {
                // If a cached file exists but yields no clip, badCallback downloads it again and
                // then loads the clip from disk.
                _coroutineManager.StartCoroutine(GetLocalAudioFileCoroutine(
                    _gameConfig.FilePrefix,
                    localFile,
                    callback,
                    () => LoadFileFromStorage(
                        priority,
                        directory,
                        fileName,
                        localFile,
                        compressed,
                        true,
                        bytes => GetLocalAudioFile(_gameConfig.FilePrefix, localFile, callback))));
            }
        }
    }

    /// <summary>
    /// Uses the same lookup as GetFileCoroutine but only fills the cache. When a bundled or cached
    /// copy exists, nothing happens.
    /// </summary>
    private IEnumerator CacheFileCoroutine(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed)
    {
        var directory = Path.Combine(Application.streamingAssetsPath, path);
        var localFile = GetLocalPath(directory, fileName);
        byte[] bytes = null;

        yield return _coroutineManager.StartCoroutine(GetLocalFileCoroutine(string.Empty, localFile, compressed, result => bytes = result));

        if (bytes != null && bytes.Length > 0) //Bundled in apk asset
        {
        }
        else
        {
            directory = Path.Combine(Application.persistentDataPath, path);
            localFile = GetLocalPath(directory, fileName);

            if (!IsFileExists(Path.Combine(directory, fileName)))
            {
                // The empty callback discards the bytes, since only the file written to localFile
                // matters here. waitSaving is false because nothing reads the file afterwards.
                LoadFileFromStorage(priority, directory, fileName, localFile, compressed, false, _ => { });
            }
        }
    }

    #endregion
}
