/*
 * Delivers file bytes, audio clips or cache entries by trying StreamingAssets first, but only for
 * names in GameConfig.StreamingFiles. It then tries a copy under persistentDataPath and finally
 * downloads from a server. Downloads wait in one queue per priority, under a cap of
 * GameConfig.DownloadQueueCount running at once: LoadFileFromStorage enqueues, LoadNextFile starts
 * the lowest priority key, and each finished download frees its slot and pulls the next.
 * Downloaded bytes are decompressed if flagged and written to the persistent path, so later
 * requests read them locally. Reads and decompression run on thread-pool tasks that the coroutines
 * poll each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Briralix.Polygon2d
{
    public class StorageManager
    {
        /// <summary>
        /// Static, so one lock serializes File.ReadAllBytes across every instance's background read
        /// tasks.
        /// </summary>
        private static readonly object _reader = new object();

        [Inject]
        private readonly GameConfig _gameConfig;

        [Inject]
        private readonly RuntimeGameConfig _runtimeGameConfig;

        [Inject]
        private readonly CoroutineManager _coroutineManager;

        [Inject]
        private readonly DatabaseManager _databaseManager;

        /// <summary>
        /// Pending downloads, one FIFO queue per priority, added on first use by
        /// LoadFileFromStorage.
        /// </summary>
        private readonly Dictionary<GameEnums.FileDownloadPriority, Queue<DownloadFileInfo>> _downloadQueue =
            new Dictionary<GameEnums.FileDownloadPriority, Queue<DownloadFileInfo>>();

        /// <summary>
        /// Downloads started by LoadNextFile and not yet finished; each
        /// LoadFileFromStorageCoroutine run lowers it again through LoadNextFile(true).
        /// </summary>
        private int _currentDownloadFiles;

        /// <summary>
        /// The callback gets the file bytes, or null when every source fails.
        /// </summary>
        public void GetFile(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed, Action<byte[]> callback)
        {
            int timeout;
            if (!_gameConfig.Timeouts.TryGetValue(priority, out timeout))
            {
                // Priorities absent from the config fall back to 60 here, but to 20 in
                // GetAudioFile and CacheFile.
                timeout = 60;
            }

            // With no CoroutineManager nothing can run, so the caller gets null at once.
            if (_coroutineManager != null)
            {
                _coroutineManager.StartCoroutine(GetFileCoroutine(priority, path, fileName, compressed, timeout, callback));
            }
            else
            {
                callback?.Invoke(null);
            }
        }

        private IEnumerator GetFileCoroutine(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed,
            int timeout, Action<byte[]> callback)
        {
            string directory = GetLocalPath(Application.streamingAssetsPath, path);

            string localFile = GetLocalPath(directory, fileName);

            byte[] bytes = null;
            if (_gameConfig.StreamingFiles.Contains(fileName))
            {
                // The empty prefix makes the concatenated request path equal localFile. No bad
                // callback is passed, so a failure just leaves bytes null and falls through to the
                // persistent path.
                yield return GetStreamingAssetFileCoroutine(string.Empty, localFile, compressed, result => { bytes = result; });
            }

            if (bytes != null && bytes.Length > 0)
            {
                callback(bytes);
            }
            else
            {
                // directory is reassigned here because it also serves as the download target, so a
                // downloaded file lands where this check looks next time.
                directory = GetLocalPath(Application.persistentDataPath, path);

                localFile = GetLocalPath(directory, fileName);

                if (IsFileExists(localFile))
                {
                    // Read as uncompressed because downloads are stored after decompression. An
                    // unreadable or empty cached copy triggers a fresh download that overwrites
                    // it.
                    yield return GetLocalFileCoroutine(localFile, false, callback, () => LoadFileFromStorage(
                                                           priority, directory, fileName, localFile, compressed, false, timeout, callback));
                }
                else
                {
                    LoadFileFromStorage(priority, directory, fileName, localFile, compressed, false, timeout, callback);
                }
            }
        }

        /// <summary>
        /// Reads the file on a thread-pool task under the shared lock, then waits frame by frame
        /// for the task to end.
        /// </summary>
        private static IEnumerator GetLocalFileCoroutine(string path, bool compressed, [NotNull] Action<byte[]> callback,
            Action badCallback = null)
        {
            byte[] bytes = null;
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    lock (_reader)
                    {
                        bytes = File.ReadAllBytes(path);
                    }

                    if (compressed)
                    {
                        bytes = ClzfPlugin.Decompress(ref bytes);
                    }
                }
                catch (Exception e)
                {
                    bytes = null;
                    DebugManager.LogException(e);
                }
            });

            yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);
            if (!task.IsCompleted)
            {
                bytes = null;
            }

            yield return null;

            // An empty file counts as bad. If badCallback is null, neither callback runs and the
            // caller is never answered.
            if (bytes == null || bytes.Length == 0)
            {
                DebugManager.LogWarningFormat("Bad local file: {0}", path);
                badCallback?.Invoke();
            }
            else
            {
                callback(bytes);
            }
        }

        /// <summary>
        /// Goes through UnityWebRequest because StreamingAssets may sit inside the app package on
        /// some platforms, where File APIs cannot open it. path and fileName are joined with no
        /// separator.
        /// </summary>
        private static IEnumerator GetStreamingAssetFileCoroutine(string path, string fileName, bool compressed, [NotNull] Action<byte[]> callback,
            Action badCallback = null)
        {
            path += fileName;

            {
                byte[] bytes = null;
                using (var www = UnityWebRequest.Get(path))
                {
                    yield return www.SendWebRequest();

                    // A request error is reported only through badCallback; callers in this class
                    // pass none, so their result stays null.
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        DebugManager.LogWarningFormat("GetStreamingAssetFileCoroutine: {0} \r\n {1}", path, www.error);
                        badCallback?.Invoke();
                        yield break;
                    }

                    bytes = www.downloadHandler.data;

                    if (compressed)
                    {
                        // Decompression runs off the main thread; an exception is logged, not
                        // rethrown.
                        var task = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                bytes = ClzfPlugin.Decompress(ref bytes);
                            }
                            catch (Exception e)
                            {
                                DebugManager.LogException(e);
                            }
                        });

                        yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);
                        if (!task.IsCompleted)
                        {
                            bytes = null;
                        }
                    }
                }

                // Checked after the request is disposed; an empty payload is treated the same as a
                // failed one.
                if (bytes == null || bytes.Length ==0)
                {
                    DebugManager.LogWarningFormat("Bad local file: {0}", path);
                    badCallback?.Invoke();
                }
                else
                {
                    yield return null;
                    callback(bytes);
                }
            }
        }

        /// <summary>
        /// A null callback is replaced by a no-op so the coroutines can invoke it unconditionally.
        /// </summary>
        public void GetAudioFile(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed,
            Action<AudioClip> callback = null)
        {
            int timeout;
            if (!_gameConfig.Timeouts.TryGetValue(priority, out timeout))
            {
                timeout = 20;
            }

            callback = callback ?? (_ => { });
            _coroutineManager.StartCoroutine(GetAudioFileCoroutine(priority, path, fileName, compressed, timeout, callback));
        }

        private IEnumerator GetAudioFileCoroutine(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed,
            int timeout, Action<AudioClip> callback)
        {
            string directory = GetLocalPath(Application.streamingAssetsPath, path);

            string localFile = GetLocalPath(directory, fileName);

            AudioClip clip = null;
            if (_gameConfig.StreamingFiles.Contains(fileName))
            {
                // A request error calls the callback with null, which leaves clip null and moves
                // on to the persistent copy.
                yield return GetLocalAudioFileCoroutine(string.Empty, localFile, result => { clip = result; });
            }

            if (clip != null)
            {
                callback(clip);
            }
            else
            {
                directory = GetLocalPath(Application.persistentDataPath, path);

                localFile = GetLocalPath(directory, fileName);

                if (IsFileExists(localFile))
                {
                    // FilePrefix is prepended to the on-disk path for the audio request. A request
                    // error reports null straight to the caller; only a clip that fails to decode
                    // triggers a re-download.
                    _coroutineManager.StartCoroutine(GetLocalAudioFileCoroutine(_gameConfig.FilePrefix, localFile, callback, () =>
                    {
                        // waitSaving is true so the file is fully written before it is reread. The
                        // downloaded bytes are ignored and the clip is loaded from disk, so a
                        // failed download ends in a request error and a null clip.
                        LoadFileFromStorage(priority, directory, fileName, localFile, compressed, true, timeout,
                            _ => GetLocalAudioFile(_gameConfig.FilePrefix, localFile, callback));
                    }));
                }
                else
                {
                    LoadFileFromStorage(priority, directory, fileName, localFile, compressed, true, timeout,
                        _ => GetLocalAudioFile(_gameConfig.FilePrefix, localFile, callback));
                }
            }
        }

        private void GetLocalAudioFile(string path, string fileName, Action<AudioClip> callback = null, Action badCallback = null)
        {
            _coroutineManager.StartCoroutine(GetLocalAudioFileCoroutine(path, fileName, callback, badCallback));
        }

        private IEnumerator GetLocalAudioFileCoroutine(string path, string fileName, [NotNull] Action<AudioClip> callback,
            Action badCallback = null)
        {
            // path and fileName are joined with no separator.
            path += fileName;

            {
                using (var www = UnityWebRequestMultimedia.GetAudioClip(path, _gameConfig.AudioType))
                {
                    yield return www.SendWebRequest();

                    // Request errors go to callback with null rather than to badCallback.
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        DebugManager.LogWarningFormat("GetLocalAudioFileCoroutine: {0} \r\n {1}", path, www.error);
                        callback(null);
                        yield break;
                    }

                    AudioClip audioClip;
                    try
                    {
                        // Decoding failures go to badCallback instead, and callback is not called.
                        audioClip = DownloadHandlerAudioClip.GetContent(www);
                    }
                    catch (Exception e)
                    {
                        DebugManager.LogErrorFormat("Bad local audio file: {0}", path);
                        DebugManager.LogException(e);
                        badCallback?.Invoke();
                        yield break;
                    }

                    callback(audioClip);
                }
            }
        }

        /// <summary>
        /// Only queues the request; it starts at once only if a download slot is free, otherwise it
        /// waits until a running download finishes.
        /// </summary>
        private void LoadFileFromStorage(GameEnums.FileDownloadPriority priority, string directory, string fileName,
            string localFile, bool compressed, bool waitSaving, int timeout, Action<byte[]> callback = null)
        {
            var fileInfo = new DownloadFileInfo
            {
                directory = directory,
                fileName = fileName,
                localFile = localFile,
                compressed = compressed,
                waitSaving = waitSaving,
                timeout = timeout,
                callback = callback
            };

            if (!_downloadQueue.ContainsKey(priority))
            {
                _downloadQueue.Add(priority, new Queue<DownloadFileInfo>());
            }

            _downloadQueue[priority].Enqueue(fileInfo);

            LoadNextFile();
        }

        /// <summary>
        /// Starts at most one download per call. Example with DownloadQueueCount 2 and three
        /// requests: two start, the third waits; when one finishes, LoadNextFile(true) drops the
        /// count from 2 to 1 and starts the third.
        /// </summary>
        private void LoadNextFile(bool decrement = false)
        {
            if (decrement)
            {
                _currentDownloadFiles--;
            }

            if (_currentDownloadFiles < _gameConfig.DownloadQueueCount)
            {
                var queues = _downloadQueue.Where(d => d.Value.Count > 0).ToArray();
                if (queues.Any())
                {
                    // Among non-empty queues, the one with the smallest priority enum value is
                    // served first.
                    var first = queues.First(q => q.Key == queues.Min(d => d.Key));

                    DownloadFileInfo fileInfo = first.Value.Dequeue();

                    _currentDownloadFiles++;

                    _coroutineManager.StartCoroutine(LoadFileFromStorageCoroutine(fileInfo));
                }
            }
        }

        /// <summary>
        /// A struct, so each queued entry and the coroutine parameter hold their own copy of these
        /// fields.
        /// </summary>
        private struct DownloadFileInfo
        {
            public string directory;
            public string fileName;
            public string localFile;
            public bool compressed;
            public bool waitSaving;
            public int timeout;
            public Action<byte[]> callback;
        }

        private IEnumerator LoadFileFromStorageCoroutine(DownloadFileInfo fileInfo)
        {
            byte[] bytes = null;

            // Without a connection no attempt is made, and the callback receives null.
            if (InternetManager.CheckInternetConnection())
            {
                FileManager.CreateDirectory(fileInfo.directory);

                // One attempt per configured server, at least one; with 3 servers there are up to
                // 3 requests, each failure followed by a ChangeServer call.
                var servers = _runtimeGameConfig.Servers.Servers != null && _runtimeGameConfig.Servers.Servers.Count > 0
                    ? _runtimeGameConfig.Servers.Servers.Count
                    : 1;

                while (servers-- > 0)
                {
                    // The URL is the static RuntimeGameConfig.Server, then ServerApi, then
                    // fileName; the subfolder in path is not part of it.
                    yield return NetworkManager.GetFileRequestCoroutine(
                        string.Concat(RuntimeGameConfig.Server, _gameConfig.ServerApi, fileInfo.fileName),
                        result => bytes = result, fileInfo.timeout);

                    if (bytes != null && bytes.Length > 0)
                    {
                        if (fileInfo.compressed)
                        {
                            var task = Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    bytes = ClzfPlugin.Decompress(ref bytes);
                                }
                                catch (Exception e)
                                {
                                    DebugManager.LogException(e);
                                    // Rethrown so the task faults and the faulted check below
                                    // discards the undecompressed bytes.
                                    throw;
                                }
                            });

                            yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);
                            if (task.IsFaulted)
                            {
                                bytes = null;
                            }
                        }
                    }

                    if (bytes != null && bytes.Length > 0)
                    {
                        // Write errors are only logged; the bytes still reach the callback.
                        var taskWriteFile = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                File.WriteAllBytes(fileInfo.localFile, bytes);
                            }
                            catch (Exception e)
                            {
                                DebugManager.LogException(e);
                            }
                        });

                        // Only audio requests wait, since they reread the file from disk; other
                        // callbacks may fire while the write is still running.
                        if (fileInfo.waitSaving)
                        {
                            yield return new WaitUntil(() => taskWriteFile.IsCompleted || taskWriteFile.IsFaulted);
                        }

                        break;
                    }

                    bool changeServer = false;
                    // After a failed attempt, DatabaseManager decides whether to switch servers;
                    // if it declines, retries stop.
                    yield return _databaseManager.ChangeServer(result => changeServer = result);

                    if (!changeServer)
                    {
                        break;
                    }
                }
            }

            // Receives the decompressed bytes, or null after all attempts fail.
            if (fileInfo.callback != null)
            {
                fileInfo.callback(bytes);
            }

            // Must run on every path: it frees this download's slot and starts the next queued
            // file, otherwise the queue would stall.
            LoadNextFile(true);
        }

        /// <summary>
        /// Makes sure a file is available locally without returning its contents.
        /// </summary>
        public void CacheFile(GameEnums.FileDownloadPriority priority, string path, string fileName, bool compressed)
        {
            int timeout;
            if (!_gameConfig.Timeouts.TryGetValue(priority, out timeout))
            {
                timeout = 20;
            }

            _coroutineManager.StartCoroutine(CacheFileCoroutine(priority, path, fileName, compressed, timeout));
        }

        private IEnumerator CacheFileCoroutine(GameEnums.FileDownloadPriority priority, string path, string fileName,
            bool compressed, int timeout)
        {
            string directory = GetLocalPath(Application.streamingAssetsPath, path);

            string localFile = GetLocalPath(directory, fileName);

            byte[] bytes = null;
            if (_gameConfig.StreamingFiles.Contains(fileName))
            {
                // For listed streaming files, the whole file is read and decompressed just to
                // confirm it is present.
                yield return GetStreamingAssetFileCoroutine(string.Empty, localFile, compressed, result => { bytes = result; });
            }

            if (bytes == null || bytes.Length == 0)
            {
                directory = GetLocalPath(Application.persistentDataPath, path);

                localFile = GetLocalPath(directory, fileName);

                // An existing persistent copy is neither checked nor refreshed; only missing files
                // are downloaded, with a no-op callback.
                if (!IsFileExists(localFile))
                {
                    LoadFileFromStorage(priority, directory, fileName, localFile, compressed, false, timeout, _ => { });
                }
            }
        }

        private static string GetLocalPath(string path, string fileName)
        {
            // Path.Combine returns fileName unchanged when it is a rooted path.
            return Path.Combine(path, fileName);
        }

        public static bool IsFileExists(string path)
        {
            return File.Exists(path);
        }

        public static IEnumerator CreateObjectFromFile(byte[] bytes, Transform parent = null, Vector2 position = default,
            Action<GameObject> callback = null, bool unloadedAllAssetBundles = true)
        {
            if (bytes != null && bytes.Length > 0)
            {
                if (unloadedAllAssetBundles)
                {
                    // Unloading with true also releases assets loaded from those bundles, not just
                    // the bundle data.
                    AssetBundle.UnloadAllAssetBundles(true);
                }

                var bundle = AssetBundle.LoadFromMemoryAsync(bytes);
                yield return bundle;

                if (bundle != null && bundle.assetBundle != null)
                {
                    // Only the first asset in the bundle is used; a bundle with no assets would
                    // make this index throw.
                    var assetLoadRequest = bundle.assetBundle.LoadAssetAsync<GameObject>(bundle.assetBundle.GetAllAssetNames()[0]);
                    yield return assetLoadRequest;

                    if (assetLoadRequest != null && assetLoadRequest.asset != null)
                    {
                        var obj = UnityEngine.Object.Instantiate(assetLoadRequest.asset as GameObject, position, Quaternion.identity, parent);
                        // Unload(false) frees the bundle but keeps the loaded asset, so the new
                        // instance stays intact.
                        bundle.assetBundle.Unload(false);
                        callback.SafeInvoke(obj);
                        yield break;
                    }
                }
            }

            // Reached by every failure path: empty input, a bundle that fails to load, or a
            // missing asset. The callback then gets null.
            DebugManager.LogError("Failed CreateObjectFromFile");
            callback.SafeInvoke(null);
        }
    }
}
