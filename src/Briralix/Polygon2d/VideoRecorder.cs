/*
 * Records the video camera to MP4 with NatCorder and hands the saved file path to a caller.
 * Initialize clears leftover .mp4 files from the persistent data folder in the background. A
 * recording starts in a coroutine and reports success through its callback. StopRecording stores a
 * path callback that VideoCallback delivers a frame later, and a finished file that no caller is
 * waiting for is deleted. Dispose stops recording once a recording has been started.
 */
namespace Briralix.Polygon2d
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Threading.Tasks;
    using NatCorderU.Core;
    using NatCorderU.Core.Clocks;
    using NatCorderU.Core.Recorders;
    using UnityEngine;
    using Zenject;

    public class VideoRecorder : IInitializable, IDisposable
    {
        [Inject] private readonly VideoCamera _videoCamera;
        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly CoroutineManager _coroutineManager;

        /// <summary>
        /// Callback waiting for the file path of the recording being stopped; null when no caller
        /// wants the file.
        /// </summary>
        private Action<string> _currentCallback;
        /// <summary>
        /// Set when recording is requested and never cleared, so Dispose calls StopRecording after
        /// any earlier start.
        /// </summary>
        private bool _startRecord;
        private CameraRecorder _videoRecorder;
        private int _targetFrameRate = 30;

        public void Initialize()
        {
            // The path is read here because Unity APIs such as persistentDataPath must be called
            // on the main thread, unlike the task below.
            string persistentDataPath = Application.persistentDataPath;
            Task.Run(() =>
            {
                if (Directory.Exists(persistentDataPath))
                {
                    var di = new DirectoryInfo(persistentDataPath);
                    var files = di.GetFiles("*.mp4");
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file.FullName);
                        }
                        catch(Exception e)
                        {
                            DebugManager.LogException(e);
                        }
                    }
                }
            });
        }

        public bool StartRecording(Vector2Int resolution, bool watermark, Action<bool> callback)
        {
            DebugManager.LogFormat("StartRecording: IsRecording = {0}", NatCorder.IsRecording);
            // Returns false and starts nothing while NatCorder is already recording.
            if (NatCorder.IsRecording)
            {
                return false;
            }
            else
            {
                _startRecord = true;
                _coroutineManager.StartCoroutine(StartRecording(resolution[0], resolution[1], watermark, callback));
                return true;
            }
        }

        private IEnumerator StartRecording(int width, int height, bool watermark, Action<bool> callback)
        {
            // A leftover callback from a previous stop is dropped so it cannot receive this
            // recording's path.
            _currentCallback = null;
            _videoCamera.SetVideoOrthographicSize(width, height, watermark);
            var videoFormat = new VideoFormat(width, height, _targetFrameRate, 5909760, 3);
            var result = false;
            var clock = new RealtimeClock();
            // The recording has no audio track and reports its saved path to VideoCallback when
            // stopped.
            NatCorder.StartRecording(Container.MP4, videoFormat, AudioFormat.None, VideoCallback);
            _videoRecorder = CameraRecorder.Create(_videoCamera.Camera, clock);
            result = true;
            yield return null;

            // The caller receives true one frame after recording begins.
            callback(result);
        }

        public void StopRecording(Action<string> callback = null)
        {
            DebugManager.LogFormat("StopRecording: IsRecording = {0}", NatCorder.IsRecording);

            if (_videoRecorder != null)
            {
                _videoRecorder.Dispose();
            }
            // When nothing is recording, the callback gets null at once, because no file will be
            // produced.
            if (NatCorder.IsRecording)
            {
                _currentCallback = callback;
                NatCorder.StopRecording();
            }
            else
            {
                AdvancedMethods.SafeInvoke(callback, null);
            }
        }

        private void VideoCallback(string path)
        {
            DebugManager.LogFormat("VideoCallback: path = {0}", path);

            if (_videoCamera != null)
            {
                _videoCamera.SetDefaultOrthographicSize();
            }

            if (_coroutineManager != null)
            {
                _coroutineManager.StartCoroutine(InvokeCallbackCoroutine(path));
            }
            else
            {
                if (_currentCallback != null)
                {
                    _currentCallback(path);
                    _currentCallback = null;
                }
            }
        }

        private IEnumerator InvokeCallbackCoroutine(string path)
        {
            // Waits a frame before delivering the path. With no caller waiting, the file is
            // deleted on a background task instead.
            yield return null;
            if (_currentCallback != null)
            {
                _currentCallback(path);
                _currentCallback = null;
            }
            else
            {
                Task.Run(() =>
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                    catch (Exception e)
                    {
                        DebugManager.LogException(e);
                    }
                });
            }
        }

        public void Dispose()
        {
            if (_startRecord)
            {
                StopRecording();
            }
        }
    }
}
