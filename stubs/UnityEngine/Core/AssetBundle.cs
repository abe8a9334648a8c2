// Stand-in for the Unity engine (UnityEngine): AssetBundle, AssetBundleCreateRequest and AssetBundleRequest.
// A bundle's bytes are UTF-8 JSON in this stand-in's own plain prefab form:
// {
//   "objects": [
//     { "id": "root", "name": "Picture", "active": true, "layer": 0, "tag": "Untagged",
//       "components": [
//         { "type": "UnityEngine.RectTransform", "fields": { "sizeDelta": { "x": 512, "y": 512 } } },
//         { "id": "image", "type": "Briralix.Polygon2d.AssetImage", "fields": { "_parts": [ { "$ref": "part1" } ] } } ] },
//     { "id": "part1", "name": "Part1", "parent": "root", "components": [] }
//   ]
// }
// Objects without "parent" are the bundle's assets (GetAllAssetNames gives their names). "type" is a full type name
// looked up in the loaded assemblies; Transform/RectTransform entries set the object's own transform. Each "fields"
// entry sets a field (any visibility) or a settable property by Newtonsoft conversion to its type; Unity structs are
// objects like {"x": 1, "y": 2} or {"r": 1, "g": 0, "b": 0, "a": 1}; {"$ref": id} names an object or component
// (a component of the wanted type is taken from a referenced object), also inside arrays and lists.
// Loading builds template objects outside any scene (no lifecycle runs); Instantiate makes the live copy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
		private readonly List<GameObject> _objects = new List<GameObject>();
		private readonly List<GameObject> _assets = new List<GameObject>();

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			request._work = () => request.assetBundle = LoadFromMemory(binary);
			EngineLoop.Schedule(request);
			return request;
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			JObject root;
			try
			{
				root = JObject.Parse(Encoding.UTF8.GetString(binary));
			}
			catch (JsonException e)
			{
				Debug.LogError("AssetBundle: not a bundle: " + e.Message);
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			Dictionary<string, Object> references = new Dictionary<string, Object>();
			List<KeyValuePair<Object, JObject>> fields = new List<KeyValuePair<Object, JObject>>();
			JArray objects = (JArray)root["objects"];
			foreach (JObject entry in objects)
			{
				GameObject go = new GameObject((string)entry["name"] ?? "GameObject", (SceneData)null);
				go._activeSelf = (bool?)entry["active"] ?? true;
				go.layer = (int?)entry["layer"] ?? 0;
				go.tag = (string)entry["tag"] ?? "Untagged";
				bundle._objects.Add(go);
				if (entry["id"] != null)
				{
					references[(string)entry["id"]] = go;
				}
				foreach (JObject component in (JArray)entry["components"] ?? new JArray())
				{
					Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)component["type"])).FirstOrDefault(t => t != null);
					if (type == null)
					{
						Debug.LogError("AssetBundle: unknown component type " + component["type"]);
						continue;
					}
					Component c = Lifecycle.AddComponent(go, type, 0, false);
					if (component["id"] != null)
					{
						references[(string)component["id"]] = c;
					}
					if (component["fields"] is JObject values)
					{
						fields.Add(new KeyValuePair<Object, JObject>(c, values));
					}
				}
			}
			for (int i = 0; i < objects.Count; i++)
			{
				JToken entry = objects[i];
				GameObject go = bundle._objects[i];
				if (entry["parent"] != null && entry["parent"].Type != JTokenType.Null)
				{
					Transform parent = ((GameObject)references[(string)entry["parent"]]).transform;
					go.transform._parent = parent;
					parent._children.Add(go.transform);
				}
				else
				{
					bundle._assets.Add(go);
				}
			}
			JsonSerializer serializer = UnityJson.CreateSerializer(references);
			foreach (KeyValuePair<Object, JObject> pair in fields)
			{
				foreach (JProperty value in pair.Value.Properties())
				{
					SetMember(pair.Key, value.Name, value.Value, serializer);
				}
			}
			bundle.name = bundle._assets.Count > 0 ? bundle._assets[0].name : string.Empty;
			s_loaded.Add(bundle);
			return bundle;
		}

		private static void SetMember(object target, string name, JToken value, JsonSerializer serializer)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(name, flags);
				if (field != null)
				{
					field.SetValue(target, value.ToObject(field.FieldType, serializer));
					return;
				}
				PropertyInfo property = t.GetProperty(name, flags);
				if (property != null && property.CanWrite)
				{
					property.SetValue(target, value.ToObject(property.PropertyType, serializer));
					return;
				}
			}
			Debug.LogWarning(string.Format("AssetBundle: {0} has no member {1}", target.GetType().Name, name));
		}

		public string[] GetAllAssetNames()
		{
			return _assets.Select(a => a.name).ToArray();
		}

		public Object LoadAsset(string name)
		{
			return _assets.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return LoadAssetAsync(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request._work = () =>
			{
				Object asset = LoadAsset(name);
				request.asset = type.IsInstanceOfType(asset) ? asset : (asset as GameObject)?.GetComponent(type);
			};
			EngineLoop.Schedule(request);
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (GameObject go in _assets)
				{
					DestroyImmediate(go);
				}
			}
			s_loaded.Remove(this);
			_destroyed = true;
		}

		public static void UnloadAllAssetBundles(bool unloadAllObjects)
		{
			foreach (AssetBundle bundle in s_loaded.ToArray())
			{
				bundle.Unload(unloadAllObjects);
			}
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
