/*
 * Records video from the injected VideoCamera using NatCorder's Replay API. Initialize deletes
 * leftover .mp4 files in the persistent data folder on a background task. StartRecording switches
 * the camera and frame rate to recording settings, starts Replay, and calls the caller back one
 * frame later. StopRecording stores a path callback that VideoCallback delivers a frame later,
 * after restoring the frame rate and camera; if no callback is stored, the finished file is
 * deleted.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using GameEnums;
using NatCorderU.Core;
using NatCorderU.Core.Recorders;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

public class VideoRecorder : IInitializable, IDisposable
{
	[Inject] private readonly VideoCamera _screenshotCamera;
	[Inject] private readonly GameConfig _gameConfig;
	[Inject] private readonly CoroutineManager _coroutineManager;

	/// <summary>
	/// Recording forces 30 fps; the previous target is kept in _currentFrameRate and restored in
	/// VideoCallback.
	/// </summary>
	private int _targetFrameRate = 30;

	private int _currentFrameRate;

	/// <summary>
	/// Set when a recording starts and never cleared, so Dispose calls StopRecording whenever any
	/// recording was started.
	/// </summary>
	private bool _startRecord;

	public void Initialize()
	{
		var path = Application.persistentDataPath;
		Task.Run(() =>
		{
			if (Directory.Exists(path))
			{
				var info = new DirectoryInfo(path);
				var files = info.GetFiles("*.mp4");
				foreach (var file in files)
				{
					try
					{
						File.Delete(file.FullName);
					}
					catch (Exception e)
					{
						DebugManager.LogException(e);
					}
				}
			}
		});
	}

	public bool StartRecording(int[] resolution, bool watermark, Action callback)
	{
		// Returns false with no effect while Replay is already recording. resolution[0] is the
		// width and resolution[1] the height.
		if (!Replay.IsRecording)
		{
			DebugManager.Log("StartRecording");
			this._startRecord = true;
			this._currentFrameRate = Application.targetFrameRate;
			this._coroutineManager.StartCoroutine(this.StartRecording(resolution[0], resolution[1], watermark, callback));
			return true;
		}
		return false;
	}

	private IEnumerator StartRecording(int width, int height, bool watermark, Action callback)
	{
		// A path callback left over from an earlier stop is dropped.
		this._currentCallback = null;
		_screenshotCamera.SetVideoOrthographicSize(width, height, watermark);
		this._screenshotCamera.Camera.enabled = true;
		Application.targetFrameRate = this._targetFrameRate;
		Configuration config = new Configuration(width, height, 30);
		Replay.StartRecording(this._screenshotCamera.Camera, config, this.VideoCallback);
		
		yield return null;
		
		// The caller's callback runs one frame after recording starts, between a pause and a
		// resume of Replay.
		Replay.PauseRecording();
		callback();
		Replay.ResumeRecording();
	}

	private Action<string> _currentCallback;

	public void StopRecording(Action<string> callback = null)
	{
		DebugManager.Log("StopRecording");
		if (Replay.IsRecording)
		{
			this._currentCallback = callback;
			Replay.StopRecording();
		}
		else
		{
			// When nothing is recording, the callback receives null immediately.
			callback?.Invoke(null);
		}
	}

	private void VideoCallback(string path)
	{
		Application.targetFrameRate = this._currentFrameRate;
		if (this._screenshotCamera != null)
		{
			if (this._screenshotCamera.Camera != null)
			{
				this._screenshotCamera.Camera.enabled = false;
			}
			this._screenshotCamera.SetDefaultOrthographicSize();
		}

		// The path is normally delivered on the next frame through a coroutine; without a
		// coroutine manager, the stored callback is invoked directly.
		if (this._coroutineManager != null)
		{
			this._coroutineManager.StartCoroutine(this.InvokeCallbackCoroutine(path));
		}
		else if (_currentCallback != null)
		{
			this._currentCallback(path);
			this._currentCallback = null;
		}
	}

	private IEnumerator InvokeCallbackCoroutine(string path)
	{
		yield return null;
		if (this._currentCallback != null)
		{
			this._currentCallback(path);
			this._currentCallback = null;
		}
		else
		{
			// No callback claimed the finished file, so it is deleted on a background task, and
			// any error is logged.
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
		if (this._startRecord)
		{
			StopRecording();
		}
	}
}
