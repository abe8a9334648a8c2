// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): a fetch reads the flat JSON object RemoteConfig.json (parameter name -> value) from UnityEngine.Resources.Folder; values answer from the activated fetch, else from the defaults the code set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.RemoteConfig
{
	public enum LastFetchStatus
	{
		Success,
		Failure,
		Pending
	}

	public enum FetchFailureReason
	{
		Invalid,
		Throttled,
		Error
	}

	public class ConfigSettings
	{
		public bool IsDeveloperMode { get; set; }
	}

	public class ConfigInfo
	{
		public DateTime FetchTime { get; internal set; }
		public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
		public FetchFailureReason LastFetchFailureReason { get; internal set; }
		public DateTime ThrottledEndTime { get; internal set; }
	}

	public struct ConfigValue
	{
		public string StringValue { get; internal set; }
	}

	public static class FirebaseRemoteConfig
	{
		public const string FileName = "RemoteConfig.json";

		private static readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();
		private static Dictionary<string, string> _fetched;
		private static Dictionary<string, string> _active = new Dictionary<string, string>();

		public static ConfigSettings Settings { get; set; } = new ConfigSettings();
		public static ConfigInfo Info { get; } = new ConfigInfo();

		public static void SetDefaults(IDictionary<string, object> defaults)
		{
			foreach (var pair in defaults)
			{
				_defaults[pair.Key] = pair.Value is bool b ? (b ? "true" : "false") : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The cacheExpiration argument and Settings are ignored, so every call rereads the file;
		/// Firebase instead serves values fetched within that period from its cache without going
		/// to the server.
		/// </summary>
		public static Task FetchAsync(TimeSpan cacheExpiration)
		{
			var path = Path.Combine(UnityEngine.Resources.Folder ?? string.Empty, FileName);
			if (!File.Exists(path))
			{
				Info.LastFetchStatus = LastFetchStatus.Failure;
				Info.LastFetchFailureReason = FetchFailureReason.Error;
				return Task.FromException(new FileNotFoundException("No remote config", path));
			}
			_fetched = new Dictionary<string, string>();
			foreach (var pair in JObject.Parse(File.ReadAllText(path)))
			{
				_fetched[pair.Key] = pair.Value.Type == JTokenType.String ? (string) pair.Value : pair.Value.ToString(Formatting.None);
			}
			Info.LastFetchStatus = LastFetchStatus.Success;
			Info.FetchTime = DateTime.UtcNow;
			return Task.CompletedTask;
		}

		public static bool ActivateFetched()
		{
			if (_fetched == null)
			{
				return false;
			}
			_active = _fetched;
			_fetched = null;
			return true;
		}

		public static ConfigValue GetValue(string key)
		{
			if (_active.TryGetValue(key, out var value) || _defaults.TryGetValue(key, out value))
			{
				return new ConfigValue { StringValue = value };
			}
			return new ConfigValue { StringValue = string.Empty };
		}
	}
}
