// Stand-in for the NatCorder video recorder (NatCorderU.Core): a recording counts the frames a CameraRecorder commits; stopping writes
// a plain-text description of the recording (format, frames, duration) to a .mp4 file under Application.persistentDataPath and hands its path to the callback.
using System;
using System.IO;
using UnityEngine;

namespace NatCorderU.Core
{
	public enum Container
	{
		MP4,
		GIF
	}

	public struct VideoFormat
	{
		public readonly int width;
		public readonly int height;
		public readonly int framerate;
		public readonly int bitrate;
		public readonly int keyframeInterval;

		public VideoFormat(int width, int height, int framerate, int bitrate, int keyframeInterval)
		{
			this.width = width;
			this.height = height;
			this.framerate = framerate;
			this.bitrate = bitrate;
			this.keyframeInterval = keyframeInterval;
		}
	}

	public struct AudioFormat
	{
		public static AudioFormat None => default;
	}

	public static class NatCorder
	{
		private static Container _container;
		private static VideoFormat _videoFormat;
		private static Action<string> _callback;
		private static DateTime _start;

		public static bool IsRecording { get; private set; }
		public static int FrameCount { get; internal set; }

		/// <summary>
		/// The audioFormat argument is ignored here, so no audio is described or recorded.
		/// </summary>
		public static void StartRecording(Container container, VideoFormat videoFormat, AudioFormat audioFormat, Action<string> videoCallback)
		{
			_container = container;
			_videoFormat = videoFormat;
			_callback = videoCallback;
			_start = DateTime.Now;
			FrameCount = 0;
			IsRecording = true;
		}

		public static void StopRecording()
		{
			IsRecording = false;
			Directory.CreateDirectory(Application.persistentDataPath);
			var path = Path.Combine(Application.persistentDataPath, "recording_" + _start.ToString("yyyy_MM_dd_HH_mm_ss_fff") + (_container == Container.MP4 ? ".mp4" : ".gif"));
			File.WriteAllText(path, $"{_container} {_videoFormat.width}x{_videoFormat.height} @{_videoFormat.framerate}fps, {FrameCount} frames, {(DateTime.Now - _start).TotalSeconds:0.###}s\n");
			_callback?.Invoke(path);
		}
	}
}

namespace NatCorderU.Core.Clocks
{
	public interface IClock
	{
	}

	public sealed class RealtimeClock : IClock
	{
	}
}

namespace NatCorderU.Core.Recorders
{
	using NatCorderU.Core.Clocks;

	public sealed class CameraRecorder : IDisposable
	{
		private Action _commit;

		/// <summary>
		/// The camera and clock are not used: while recording, a frame is counted once per engine
		/// update, whatever the camera renders.
		/// </summary>
		public static CameraRecorder Create(Camera camera, IClock clock = null)
		{
			var recorder = new CameraRecorder();
			recorder._commit = () =>
			{
				if (NatCorder.IsRecording)
				{
					NatCorder.FrameCount++;
				}
			};
			EngineLoop.BeforeUpdate += recorder._commit;
			return recorder;
		}

		public void Dispose()
		{
			EngineLoop.BeforeUpdate -= _commit;
		}
	}
}
