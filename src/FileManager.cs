/*
 * Loads images, asset objects and audio through the storage manager and turns raw image bytes into
 * textures, kept in a cache by the caller's key with a count of users. Conversion requests are
 * merged per key in a queue and run one at a time in a coroutine, which fills the cache and hands
 * the texture to each waiting callback. UnloadImageTexture releases a use and destroys the texture
 * when none remain. Screenshots are written as raw data under the persistent data path, in a user
 * or a default folder, on a worker thread or at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Briralix;
using Briralix.Polygon2d;

public class FileManager {
    /// <summary>
    /// A pending conversion: Count is how many requests for Key are waiting, and each request's
    /// callback is kept. Bytes, format and size come from the first request.
    /// </summary>
    public class LoadingImage {
        public string Key;
        public byte[] Bytes;
        public TextureFormat TextureFormat;
        public Vector2Int Size;
        public int Count;
        public List<Action<Texture2D>> Callbacks = new List<Action<Texture2D>>();
    }

    /// <summary>
    /// A converted texture with the number of users that still hold it.
    /// </summary>
    private class ImageTexture {
        public int Count;
        public Texture2D Texture;
    }

    [Inject] private readonly GameConfig _gameConfig;
    [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject] private readonly CoroutineManager _coroutineManager;
    [Inject] private readonly StorageManager _storageManager;

    /// <summary>
    /// Non-null while a conversion runs; at most one runs at a time.
    /// </summary>
    private Coroutine _loadTextureFromBytesCoroutine;
    private readonly Dictionary<string, ImageTexture> _loadedTextures = new Dictionary<string, ImageTexture>();
    /// <summary>
    /// Conversions not yet started, merged by key; an entry leaves this map when its conversion
    /// starts.
    /// </summary>
    private readonly Dictionary<string, LoadingImage> _queueLoadingImages = new Dictionary<string, LoadingImage>();

    // CATEGORY IMAGE
    public void LoadCategoryTexture(string key, string fileName, Vector2Int size, TextureFormat format,
        Action<Texture2D> callback) {
        // With no file name nothing loads, and the callback is never called.
        if (!string.IsNullOrEmpty(fileName)) {
            LoadTexture(key,
                System.IO.Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.CategoriesBundlePath) + '/', fileName,
                true, format, size, callback);
        }
    }

    // COLLECTION IMAGE
    public void LoadCollectionTexture(string key, string fileName, Vector2Int size, TextureFormat format,
        Action<Texture2D> callback) {
        if (!string.IsNullOrEmpty(fileName)) {
            LoadTexture(key,
                System.IO.Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.CollectionsBundlePath) + '/', fileName,
                true, format, size, callback);
        }
    }

    // LOAD PREVIEW TEXTURE AS BYTE ARRAY
    public void LoadCollectionPreviewTexture(string key, GameEnums.ImageListMode type, string fileName,
        Action<byte[]> callback, Action<Texture2D> textureCallback) {
        // A cached key gives the texture and counts a new user. Otherwise the file's raw bytes go
        // to callback, and nothing is cached here. A mode outside the four cases calls neither
        // callback.
        if (_loadedTextures.ContainsKey(key)) {
            _loadedTextures[key].Count++;
            textureCallback(_loadedTextures[key].Texture);
        } else {
            switch (type) {
                case GameEnums.ImageListMode.Collections:
                    _storageManager.GetFile(GameEnums.FileDownloadPriority.Image,
                        System.IO.Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.CollectionsBundlePath) + '/',
                        fileName, true, callback);
                    break;
                case GameEnums.ImageListMode.Categories:
                    _storageManager.GetFile(GameEnums.FileDownloadPriority.Image,
                        System.IO.Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.CategoriesBundlePath) + '/',
                        fileName, true, callback);
                    break;
                case GameEnums.ImageListMode.OurGames:
                    _storageManager.GetFile(GameEnums.FileDownloadPriority.Image,
                        System.IO.Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.OurGamesBundlePath) + '/',
                        fileName, true, callback);
                    break;
                case GameEnums.ImageListMode.News:
                    _storageManager.GetFile(GameEnums.FileDownloadPriority.Image,
                        System.IO.Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.NewsBundlePath) + '/',
                        fileName, true, callback);
                    break;
            }
        }
    }

    // MUSIC IMAGE
    public void LoadMusicTexture(string key, string fileName, Action<Texture2D> callback) {
        // The folder is the music storage value from the config, with an empty string as fallback,
        // plus a trailing slash.
        LoadTexture(key, _gameConfig.GetGameConfigValue(GameEnums.GameConfigs.storage_musics, string.Empty) + '/',
            fileName, true, _gameConfig.MusicImageFormat, _gameConfig.MusicImageSize, callback);
    }

    public void LoadImageAsset(string fileName, Vector2 position, Action<AssetImage> callback) {
        // Images are fetched uncompressed. The callback gets null when no object was made,
        // otherwise the object's AssetImage component.
        LoadAsset(System.IO.Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.GetImagesBundlePath()) + '/',
            fileName, false, position,
            obj => { callback.Invoke(obj != null ? obj.GetComponent<AssetImage>() : null); });
    }

    private void LoadAsset(string path, string fileName, bool compressed, Vector2 position,
        Action<GameObject> callback) {
        // The object is built in a coroutine from the fetched result at the given position, so the
        // callback runs later.
        _storageManager.GetFile(GameEnums.FileDownloadPriority.Asset, path, fileName, compressed, result => {
            _coroutineManager.StartCoroutine(
                StorageManager.CreateObjectFromFile(
                    result,
                    null,
                    position,
                    callback,
                    true));
        });
    }

    public void CacheImageAsset(string fileName) {
        CacheAsset(System.IO.Path.Combine(_gameConfig.GetBundlePath(), _gameConfig.GetImagesBundlePath()) + '/',
            fileName,
            false);
    }

    private void CacheAsset(string path, string fileName, bool compressed) {
        // Only passes the file to CacheFile; no object is made and nothing reports back.
        _storageManager.CacheFile(GameEnums.FileDownloadPriority.Asset, path, fileName, compressed);
    }

    // TEXTURES
    private void LoadTexture(string key, string path, string fileName, bool compressed, TextureFormat textureFormat,
        Vector2Int size, Action<Texture2D> callback) {
        // A cache hit counts a new user and calls back at once. A miss fetches the file and queues
        // its bytes, and the user count is set when the conversion finishes.
        if (_loadedTextures.ContainsKey(key)) {
            _loadedTextures[key].Count++;
            callback(_loadedTextures[key].Texture);
        } else {
            _storageManager.GetFile(GameEnums.FileDownloadPriority.Image, path, fileName, compressed,
                result => { LoadTextureFromBytes(key, ref result, textureFormat, size, callback); });
        }
    }

    /// <summary>
    /// Releases one use. Two loads of a key give a count of 2: the first unload leaves 1, and the
    /// second destroys the texture and drops the key. An unknown key is ignored.
    /// </summary>
    public void UnloadImageTexture(string key) {
        if (_loadedTextures.ContainsKey(key)) {
            _loadedTextures[key].Count--;
            if (_loadedTextures[key].Count <= 0) {
                Object.Destroy(_loadedTextures[key].Texture);
                _loadedTextures.Remove(key);
            }
        }
    }

    public bool CheckUserScreenshot(string fileName) {
        // Checks only the user screenshot folder under the persistent data path.
        string filePath = string.Format("{0}/{1}/{2}", Application.persistentDataPath,
            _gameConfig.GetScreenshotPath(true), fileName);
        if (System.IO.File.Exists(filePath)) {
            return true;
        }

        return false;
    }

    public void LoadScreenshotFile(string imageKey, string fileName, bool ignoreDefault, Action<string, byte[], bool> callback,
        Action<Texture2D> textureCallback) {
        // Here the cache is looked up by file name, not by imageKey, and a hit goes to
        // textureCallback instead of callback.
        if (_loadedTextures.ContainsKey(fileName)) {
            _loadedTextures[fileName].Count++;
            textureCallback(_loadedTextures[fileName].Texture);
        } else {
            try {
                var filePath = string.Format("{0}/{1}/{2}", Application.persistentDataPath,
                    _gameConfig.GetScreenshotPath(true),
                    fileName);
                var hasUser = _runtimeGameConfig.ProgressImagesGlobal.Images != null &&
                              _runtimeGameConfig.ProgressImagesGlobal.Images.ContainsKey(imageKey);
                // The user copy is used when the image has saved progress and its file exists; the
                // last argument of callback tells which folder was read.
                if (hasUser && System.IO.File.Exists(filePath)) {
                    _storageManager.GetFile(GameEnums.FileDownloadPriority.Preview,
                        _gameConfig.GetScreenshotPath(true) + '/', fileName, true,
                        result => { callback(imageKey, result, true); });
                } else if (!hasUser || !ignoreDefault) {
                    // The default copy is read when the image has no saved progress, or when
                    // ignoreDefault is false. With progress, no user file and ignoreDefault set,
                    // nothing is called back.
                    _storageManager.GetFile(GameEnums.FileDownloadPriority.Preview,
                        _gameConfig.GetScreenshotPath(false) + '/', fileName, true, result => {
                            callback(imageKey, result, false);
                        });
                }
            } catch (Exception ex) {
                // An exception is logged, not rethrown.
                DebugManager.LogException(ex);
            }
        }
    }

    // From bytes
    public void LoadTextureFromBytes(string key, ref byte[] bytes, TextureFormat textureFormat, Vector2Int size,
        Action<Texture2D> callback) {
        // A key already queued only gains the callback and one more count; these bytes, format and
        // size are dropped in favour of the queued ones. A key whose conversion already started is
        // no longer queued, so it gets a new entry.
        if (_queueLoadingImages.ContainsKey(key)) {
            _queueLoadingImages[key].Callbacks.Add(callback);
            _queueLoadingImages[key].Count++;
        } else {
            var loading = new LoadingImage() {
                Key = key,
                Bytes = bytes,
                TextureFormat = textureFormat,
                Size = size,
                Count = 1,
            };
            loading.Callbacks.Add(callback);
            _queueLoadingImages.Add(key, loading);
        }

        // Starts the queue if no conversion is running; otherwise the running one picks up the
        // next entry when done.
        LoadNextTextureFromBytes();
    }

    public void StopLoadingTexture(string key, Action<Texture2D> callback) {
        // Withdraws one queued request: the last one removes the whole entry, and earlier ones
        // remove only the given callback. A conversion already started is not affected.
        if (_queueLoadingImages.ContainsKey(key)) {
            _queueLoadingImages[key].Count--;
            if (_queueLoadingImages[key].Count <= 0) {
                _queueLoadingImages.Remove(key);
            } else {
                if (_queueLoadingImages[key].Callbacks.Contains(callback)) {
                    _queueLoadingImages[key].Callbacks.Remove(callback);
                }
            }
        }
    }

    private void LoadNextTextureFromBytes() {
        if (_loadTextureFromBytesCoroutine == null && _queueLoadingImages.Count > 0) {
            // Takes the first key the dictionary enumerates and removes it before starting, so
            // requests that arrive during the conversion form a new entry.
            var key = _queueLoadingImages.Keys.First();
            var loadingImage = _queueLoadingImages[key];
            _queueLoadingImages.Remove(key);
            _loadTextureFromBytesCoroutine =
                _coroutineManager.StartCoroutine(LoadTextureFromBytesCoroutine(loadingImage));
        }
    }

    private IEnumerator LoadTextureFromBytesCoroutine(LoadingImage loadingImage) {
        // Waiting a frame keeps the conversion out of the frame that queued it.
        yield return null;
        // Null or empty bytes make no texture and call no callback, but the queue still moves on.
        if (loadingImage.Bytes != null && loadingImage.Bytes.Length > 0) {
            // If another path already cached the key, this batch's loadingImage.Count is added to
            // its count.
            if (_loadedTextures.ContainsKey(loadingImage.Key)) {
                // No new texture is created, and the callbacks below get the cached one.
                _loadedTextures[loadingImage.Key].Count += loadingImage.Count;
            } else {
                // Size[0] is the width and Size[1] the height; the bytes must match that size in
                // the given format.
                var texture = new Texture2D(loadingImage.Size[0], loadingImage.Size[1], loadingImage.TextureFormat,
                    false);
                // If the bytes are rejected, the error is only logged, and the texture is still
                // cached and handed to the callbacks.
                try {
                    texture.LoadRawTextureData(loadingImage.Bytes);
                } catch (Exception ex) {
                    DebugManager.LogException(ex);
                }

                texture.name = loadingImage.Key;
                texture.wrapMode = TextureWrapMode.Clamp;
                // Apply uploads the pixels so the texture can be drawn.
                texture.Apply();
                // The new entry's count is the number of merged requests, for example 3 when three
                // callers queued the key.
                _loadedTextures.Add(loadingImage.Key, new ImageTexture() {
                    Count = loadingImage.Count,
                    Texture = texture,
                });
            }

            foreach (var callback in loadingImage.Callbacks) {
                AdvancedMethods.SafeInvoke(callback, _loadedTextures[loadingImage.Key].Texture);
            }
        }

        // Another frame passes before the next conversion starts, so each conversion takes at
        // least two frames.
        yield return null;
        _loadTextureFromBytesCoroutine = null;
        LoadNextTextureFromBytes();
    }

    public void SaveScreenshot(string fileName, Texture2D texture, Action<string> callback) {
        // If the raw data can't be read, bytes stay null and the callback gets null.
        byte[] bytes = null;
        try {
            bytes = texture.GetRawTextureData();
        } catch (Exception ex) {
            DebugManager.LogException(ex);
        }

        SaveScreenshot(fileName, ref bytes, callback);
    }

    public void SaveScreenshot(string fileName, ref byte[] bytes, Action<string> callback) {
        // Always writes to the user folder on a worker thread.
        _coroutineManager.StartCoroutine(SaveScreenshotCoroutine(fileName, bytes, true, callback));
    }

    /// <summary>
    /// Saves the texture's raw data under the user or the default screenshots folder; async writes
    /// on a worker thread, otherwise the file is written before this returns.
    /// </summary>
    public void SaveScreenshot(string fileName, Texture2D texture, bool user, bool async, Action<string> callback) {
        var bytes = texture.GetRawTextureData();
        SaveScreenshot(fileName, ref bytes, texture.width, texture.height, user, async, callback);
    }

    /// <summary>
    /// The bytes are raw texture data of width x height, stored as they are; the reader takes the
    /// size from the config.
    /// </summary>
    public void SaveScreenshot(string fileName, ref byte[] bytes, int width, int height, bool user, bool async,
        Action<string> callback) {
        if (async) {
            _coroutineManager.StartCoroutine(SaveScreenshotCoroutine(fileName, bytes, user, callback));
        } else {
            // The synchronous path writes before returning. A write error is thrown to the caller,
            // and the callback is skipped.
            string path = string.Format("{0}/{1}/", Application.persistentDataPath, _gameConfig.GetScreenshotPath(user));
            FileManager.CreateDirectory(path);
            System.IO.File.WriteAllBytes(path + fileName, bytes);
            callback?.Invoke(path + fileName);
        }
    }

    /// <summary>
    /// Writes the picture shown by the unfinished-picture notification as a JPG; a null texture
    /// deletes it.
    /// </summary>
    public void SaveUncompletedScreenshotForNotification(Texture2D texture, Action<string> callback) {
        // The file sits in the user screenshot folder under LastWorkFileName, so each call
        // replaces the previous picture.
        string path = System.IO.Path.Combine(Application.persistentDataPath, _gameConfig.GetScreenshotPath(true),
            LocalPushesManager.LastWorkFileName);
        if (texture == null) {
            if (System.IO.File.Exists(path)) {
                System.IO.File.Delete(path);
            }
            callback?.Invoke(null);
        } else {
            FileManager.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            // EncodeToJPG needs a texture whose pixels are readable from script.
            System.IO.File.WriteAllBytes(path, texture.EncodeToJPG());
            callback?.Invoke(path);
        }
    }

    public void SaveUncompletedScreenshotForNotification(ref byte[] bytes, int width, int height, Action<string> callback) {
        // Only forwards; the array is not changed.
        SaveUncompletedScreenshotForNotification(bytes, width, height, callback);
    }

    /// <summary>
    /// The bytes are RGBA32 raw data of width x height; null deletes the notification picture.
    /// </summary>
    public void SaveUncompletedScreenshotForNotification(byte[] bytes, int width, int height, Action<string> callback) {
        Texture2D texture = null;
        if (bytes != null) {
            // RGBA32 takes 4 bytes per pixel, so a 2 x 2 picture needs 16 bytes; a shorter array
            // makes LoadRawTextureData throw.
            texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.LoadRawTextureData(bytes);
        }

        SaveUncompletedScreenshotForNotification(texture, callback);
        if (texture != null) {
            // The temporary texture is destroyed after the JPG is written, since only the encoded
            // file is kept.
            Object.Destroy(texture);
        }
    }

    public void DeleteScreenshot(string fileName) {
        // Only the user copy is deleted; a missing file is ignored.
        string path = string.Format("{0}/{1}/{2}", Application.persistentDataPath, _gameConfig.GetScreenshotPath(true),
            fileName);
        if (System.IO.File.Exists(path)) {
            System.IO.File.Delete(path);
        }
    }

    /// <summary>
    /// Drops the cached asset bundle of a picture, so the next opening downloads it again.
    /// </summary>
    public void DeleteAsset(ImageModel image) {
        BadAssetImageFile(image.Asset);
    }

    public void BadAssetImageFile(string fileName) {
        // The warning is logged whether or not the file exists.
        string path = System.IO.Path.Combine(Application.persistentDataPath, _gameConfig.GetBundlePath(),
            _gameConfig.GetImagesBundlePath(), fileName);
        DebugManager.LogWarningFormat("Delete asset file: {0}", path);
        if (System.IO.File.Exists(path)) {
            System.IO.File.Delete(path);
        }
    }

    /// <summary>
    /// Forgets a loaded texture without destroying it, for an image that keeps showing it.
    /// </summary>
    public void RemoveImageTexture(string key) {
        // Unlike UnloadImageTexture, this does not destroy the texture and ignores its count; the
        // next load of the key fetches and converts it again.
        _loadedTextures.Remove(key);
    }

    private IEnumerator SaveScreenshotCoroutine(string fileName, byte[] bytes, bool user, Action<string> callback) {
        // Null or empty bytes skip the write and call back with null.
        if (bytes != null && bytes.Length > 0) {
            string userScreenshotsPath = string.Format("{0}/{1}/", Application.persistentDataPath,
                _gameConfig.GetScreenshotPath(user));

            var task = Task.Run(() => {
                FileManager.CreateDirectory(userScreenshotsPath);
                // The file name is appended on the worker thread; the coroutine reads the full
                // path only after the task finishes.
                userScreenshotsPath += fileName;
                System.IO.File.WriteAllBytes(userScreenshotsPath, bytes);
            });
            // The callback runs even if the write threw, with the path it was writing to.
            yield return new WaitUntil(() => task.IsCompleted || task.IsFaulted);

            callback?.Invoke(userScreenshotsPath);
        } else {
            callback?.Invoke(null);
        }
    }

    public void LoadAudio(string fileName, Action<AudioClip> callback) {
        // Audio files are fetched uncompressed from the configured music storage folder.
        _storageManager.GetAudioFile(GameEnums.FileDownloadPriority.Audio,
            _gameConfig.GetGameConfigValue(GameEnums.GameConfigs.storage_musics, string.Empty) + '/', fileName, false,
            callback);
    }

    public static void CreateDirectory(string path) {
        // A failure is logged instead of thrown, so a following write to that folder fails on its
        // own.
        if (!System.IO.Directory.Exists(path)) {
            try {
                System.IO.Directory.CreateDirectory(path);
            } catch (Exception ex) {
                DebugManager.LogException(ex);
            }
        }
    }
}
