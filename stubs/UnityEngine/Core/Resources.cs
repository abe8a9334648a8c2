// Stand-in for the Unity engine (UnityEngine): Resources. A GameObject path gives the prefab in <path>.prefab.json under
// Resources.Folder (the AssetBundle stand-in's JSON form, its root object named after the path) if there is one, else a
// blank placeholder prefab (a template outside any scene, named after the path); other assets come from files under Resources.Folder (set by the host):
// a ScriptableObject from <path>.json (serialized fields), a type with a string constructor (e.g. TextAsset) from
// <path>.json/.txt/.bytes; otherwise null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		public static string Folder { get; set; }

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(GameObject));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			if (!s_loaded.TryGetValue(key, out Object asset) || !asset)
			{
				asset = Create(path, systemTypeInstance);
				if (asset)
				{
					asset.name = Path.GetFileName(path);
					s_loaded[key] = asset;
				}
			}
			return asset;
		}

		private static Object Create(string path, Type type)
		{
			if (type == typeof(GameObject))
			{
				string prefabFile = Path.Combine(Folder ?? string.Empty, path + ".prefab.json");
				if (Folder != null && File.Exists(prefabFile))
				{
					AssetBundle bundle = AssetBundle.LoadFromMemory(File.ReadAllBytes(prefabFile));
					bundle.Unload(false);
					return bundle.LoadAsset(Path.GetFileName(path));
				}
				// A blank prefab: a UI root, as the game's prefabs are.
				GameObject prefab = new GameObject(Path.GetFileName(path), (SceneData)null);
				prefab.AddComponent<RectTransform>();
				prefab.AddComponent<Canvas>();
				return prefab;
			}
			string file = new[] { ".json", ".txt", ".bytes" }.Select(e => Path.Combine(Folder ?? string.Empty, path + e)).FirstOrDefault(File.Exists);
			if (Folder == null || file == null)
			{
				return null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
				UnityJson.CreateSerializer(new Dictionary<string, Object>()).Populate(JObject.Parse(File.ReadAllText(file)).CreateReader(), so);
				Lifecycle.Invoke(so, "Awake");
				Lifecycle.Invoke(so, "OnEnable");
				return so;
			}
			return type.GetConstructor(new[] { typeof(string) }) != null ? (Object)Activator.CreateInstance(type, File.ReadAllText(file)) : null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation(null, false);
		}
	}
}
