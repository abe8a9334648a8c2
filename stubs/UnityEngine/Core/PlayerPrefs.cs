// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		private static Store s_store;
		private static string s_path;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		private static Store Prefs
		{
			get
			{
				if (s_store == null || s_path != FilePath)
				{
					s_path = FilePath;
					s_store = File.Exists(s_path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(s_path)) : new Store();
				}
				return s_store;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) { return Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue; }

		public static void SetInt(string key, int value) { DeleteKey(key); Prefs.ints[key] = value; }
		public static void SetFloat(string key, float value) { DeleteKey(key); Prefs.floats[key] = value; }
		public static void SetString(string key, string value) { DeleteKey(key); Prefs.strings[key] = value; }

		public static bool HasKey(string key) { return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			Prefs.ints.Remove(key);
			Prefs.floats.Remove(key);
			Prefs.strings.Remove(key);
		}

		public static void DeleteAll() { s_store = new Store(); s_path = FilePath; }

		public static void Save()
		{
			Store store = Prefs;
			Directory.CreateDirectory(Path.GetDirectoryName(s_path));
			File.WriteAllText(s_path, JsonConvert.SerializeObject(store, Formatting.Indented));
		}
	}
}
