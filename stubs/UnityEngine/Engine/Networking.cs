// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest over real HTTP (HttpClient, run on a task; file:// URLs and plain
// paths read the local file), its async operation polled by coroutines, the download handlers and UnityWebRequestMultimedia.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		public byte[] data { get; internal set; }

		public string text
		{
			get { return data == null ? null : Encoding.UTF8.GetString(data); }
		}

		internal virtual void Complete(string url)
		{
		}

		/// <summary>
		/// Dispose is empty in this stub, unlike Unity, where disposing a download handler releases
		/// its native memory.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class DownloadHandlerAudioClip : DownloadHandler
	{
		private readonly AudioType _audioType;

		public DownloadHandlerAudioClip(string url, AudioType audioType)
		{
			_audioType = audioType;
		}

		public AudioClip audioClip { get; private set; }

		internal override void Complete(string url)
		{
			bool riff = data.Length >= 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE";
			if (_audioType == AudioType.WAV && !riff)
				return;
			// Bytes that are not a RIFF/WAVE file give an empty clip here, unlike Unity, which
			// decodes compressed audio such as MP3 and Ogg Vorbis.
			audioClip = riff ? ReadWav(data) : new AudioClip();
			audioClip.name = url;
		}

		private static AudioClip ReadWav(byte[] bytes)
		{
			int channels = 1, frequency = 44100, bits = 16, samples = 0;
			for (int o = 12; o + 8 <= bytes.Length;)
			{
				string id = Encoding.ASCII.GetString(bytes, o, 4);
				int size = BitConverter.ToInt32(bytes, o + 4);
				if (id == "fmt ")
				{
					channels = BitConverter.ToInt16(bytes, o + 10);
					frequency = BitConverter.ToInt32(bytes, o + 12);
					bits = BitConverter.ToInt16(bytes, o + 22);
				}
				else if (id == "data")
				{
					samples = Math.Min(size, bytes.Length - o - 8) / (channels * bits / 8);
				}
				o += 8 + size + (size & 1);
			}
			// Only the format fields and the data length are read, and none of the file's samples
			// are passed to the clip, unlike Unity, which loads the decoded audio into it.
			return AudioClip.Create(null, samples, channels, frequency, false);
		}

		public static AudioClip GetContent(UnityWebRequest www)
		{
			AudioClip clip = ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
			if (clip == null)
				throw new InvalidOperationException("Failed to decode audio clip: " + www.url);
			return clip;
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress,
			Success,
			ConnectionError,
			ProtocolError,
			DataProcessingError
		}

		private static readonly HttpClient _client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		private Dictionary<string, string> _responseHeaders;

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler)
		{
			this.url = url;
			this.method = method;
			this.downloadHandler = downloadHandler;
		}

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public Result result { get; private set; }
		public string error { get; private set; }
		public long responseCode { get; private set; }

		public bool isNetworkError
		{
			get { return result == Result.ConnectionError; }
		}

		public bool isHttpError
		{
			get { return result == Result.ProtocolError; }
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());
		}

		public Dictionary<string, string> GetResponseHeaders()
		{
			return _responseHeaders;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var operation = new UnityWebRequestAsyncOperation();
			// The request runs on a thread-pool task, and that task's continuation marks the
			// operation done, unlike Unity, which finishes web requests on the main thread.
			Task.Run(Send).ContinueWith(_ => operation.Complete());
			return operation;
		}

		private async Task Send()
		{
			byte[] bytes = null;
			try
			{
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
				{
					string path = uri != null ? uri.LocalPath : url;
					if (!File.Exists(path))
					{
						Fail(Result.ConnectionError, 0, "Cannot connect to destination host");
						return;
					}
					bytes = await File.ReadAllBytesAsync(path);
					responseCode = 200;
				}
				else
				{
					using (var cancel = new CancellationTokenSource())
					using (var message = new HttpRequestMessage(new HttpMethod(method), uri))
					{
						if (timeout > 0)
							cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
						using (HttpResponseMessage response = await _client.SendAsync(message, cancel.Token))
						{
							bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
							responseCode = (long)response.StatusCode;
							_responseHeaders = response.Headers.Concat(response.Content.Headers)
								.ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
							if (responseCode >= 400)
							{
								downloadHandler.data = bytes;
								Fail(Result.ProtocolError, responseCode, string.Format("HTTP/1.1 {0} {1}", responseCode, response.ReasonPhrase));
								return;
							}
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				Fail(Result.ConnectionError, 0, "Request timeout");
				return;
			}
			catch (Exception)
			{
				Fail(Result.ConnectionError, 0, "Cannot connect to destination host");
				return;
			}
			downloadHandler.data = bytes;
			downloadHandler.Complete(url);
			result = Result.Success;
		}

		private void Fail(Result failure, long code, string message)
		{
			result = failure;
			responseCode = code;
			error = message;
		}

		public void Dispose()
		{
		}
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
		{
			return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType));
		}
	}
}
