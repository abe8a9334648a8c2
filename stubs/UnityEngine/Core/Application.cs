// Stand-in for the Unity engine (UnityEngine): Application (paths with public setters for the host, product data,
// platform, language, reachability, Quit, OpenURL), RuntimePlatform and NetworkReachability.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

	public static class Application
	{
		private static string s_persistentDataPath;

		// Like on a device, the folder exists once the path is known.
		public static string persistentDataPath
		{
			get { return s_persistentDataPath ?? (persistentDataPath = Path.Combine(Path.GetTempPath(), "Polygon2d", "persistent")); }
			set { s_persistentDataPath = Directory.CreateDirectory(value).FullName; }
		}

		public static string dataPath { get; set; } = AppContext.BaseDirectory;
		public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string version { get; set; } = "1.0.0";
		public static string identifier { get; set; } = "com.briralix.polygon2d";
		public static string productName { get; set; } = "Polygon2d";
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static RuntimePlatform platform { get; set; } =
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
			RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		public static SystemLanguage systemLanguage
		{
			get
			{
				string language = CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0];
				return Enum.TryParse(language, out SystemLanguage value) ? value : SystemLanguage.Unknown;
			}
		}

		public static event Action quitting;

		/// <summary>
		/// In this stub, Quit only logs, sends OnApplicationQuit to every object, raises quitting
		/// and saves PlayerPrefs, and the process keeps running; in Unity, Quit closes a running
		/// player.
		/// </summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Lifecycle.SendToAll("OnApplicationQuit", null);
			quitting?.Invoke();
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Only logs the URL in this stub; Unity hands it to the platform to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>
		/// Always false here, and the delegate is never called; Unity returns true and calls back
		/// on platforms that support an advertising identifier.
		/// </summary>
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			return false;
		}
	}
}
