// Stand-in for the Unity engine (UnityEngine.SceneManagement): Scene, SceneManager and LoadSceneMode.
// Scenes are not files: loading a scene destroys the old scene's roots (but not DontDestroyOnLoad ones),
// makes the new scene active and asks the host to build it through SceneManager.SceneBuilder(name); as in Unity,
// Awake/OnEnable of the new objects run once the builder returns (so the builder may inject first), then sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	internal sealed class SceneData
	{
		internal string _name;
		internal int _buildIndex;
		internal bool _isLoaded = true;
	}

	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene : IEquatable<Scene>
	{
		internal readonly SceneData _data;

		internal Scene(SceneData data) { _data = data; }

		public string name { get { return _data?._name; } }
		public int buildIndex { get { return _data == null ? -1 : _data._buildIndex; } }
		public bool isLoaded { get { return _data != null && _data._isLoaded; } }

		public bool IsValid() { return _data != null; }

		/// <summary>
		/// An invalid scene gives an empty array in this stub, while Unity throws an
		/// ArgumentException for it.
		/// </summary>
		public GameObject[] GetRootGameObjects()
		{
			SceneData data = _data;
			return GameObject.s_all.Where(go => go.transform._parent == null && go._scene == data && data != null).ToArray();
		}

		public static bool operator ==(Scene a, Scene b) { return a._data == b._data; }
		public static bool operator !=(Scene a, Scene b) { return a._data != b._data; }

		public bool Equals(Scene other) { return _data == other._data; }
		public override bool Equals(object other) { return other is Scene s && Equals(s); }
		public override int GetHashCode() { return _data == null ? 0 : _data.GetHashCode(); }
	}

	public static class SceneManager
	{
		internal static readonly SceneData DontDestroyOnLoadScene = new SceneData { _name = "DontDestroyOnLoad", _buildIndex = -1 };
		internal static SceneData s_active = new SceneData { _name = string.Empty, _buildIndex = -1 };
		private static readonly List<SceneData> s_loaded = new List<SceneData> { s_active };
		private static readonly List<string> s_buildOrder = new List<string>();

		public static Action<string> SceneBuilder;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return new Scene(s_active); }

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			EngineLoop.OutsideFrame(() => Load(sceneName, mode));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return new AsyncOperation(() => Load(sceneName, mode), true);
		}

		private static void Load(string sceneName, LoadSceneMode mode)
		{
			if (!s_buildOrder.Contains(sceneName))
			{
				s_buildOrder.Add(sceneName);
			}
			// Any scene name loads in this stub, and its build index is the order in which names
			// were first loaded; Unity takes the index from the build settings and will not load a
			// name missing from them.
			SceneData scene = new SceneData { _name = sceneName, _buildIndex = s_buildOrder.IndexOf(sceneName) };
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData old in s_loaded)
				{
					foreach (GameObject root in new Scene(old).GetRootGameObjects())
					{
						Object.DestroyImmediate(root);
					}
					old._isLoaded = false;
				}
				s_loaded.Clear();
				s_active = scene;
				Time.LevelLoaded();
			}
			s_loaded.Add(scene);
			// In additive mode the new scene is active only while it is built and activated, and
			// then the previous one comes back; Unity does not make an additively loaded scene
			// active.
			SceneData previous = s_active;
			s_active = scene;
			Lifecycle.s_holdActivation++;
			try
			{
				SceneBuilder?.Invoke(sceneName);
			}
			finally
			{
				Lifecycle.s_holdActivation--;
			}
			foreach (GameObject root in new Scene(scene).GetRootGameObjects().Concat(new Scene(DontDestroyOnLoadScene).GetRootGameObjects()))
			{
				if (root.activeInHierarchy)
				{
					Lifecycle.ActivateTree(root);
				}
			}
			if (mode == LoadSceneMode.Additive)
			{
				s_active = previous;
			}
			sceneLoaded?.Invoke(new Scene(scene), mode);
		}
	}
}
