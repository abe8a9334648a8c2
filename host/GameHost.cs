using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Briralix.Polygon2d;
using GameServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

namespace Polygon2d.Host
{
	/// <summary>
	/// Does the engine's part of starting the game: settings, the content server, the project
	/// context with the project-wide installers, each scene from the table in Scenes, and frames.
	/// </summary>
	public class GameHost : IDisposable
	{
		private ContentServer _server;

		public GameConfig GameConfig { get; private set; }

		public void Start(string dataPath)
		{
			Application.persistentDataPath = Path.GetFullPath(dataPath);
			Resources.Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

			GameConfig = Resources.Load<GameConfig>("GameConfig");
			// The engine's layer settings: the game's layers, in their order.
			foreach (var layer in GameConfig.Layers.Values)
			{
				LayerMask.NameToLayer(layer);
			}

			_server = new ContentServer(ContentServer.DefaultRoot, new Uri(GameConfig.DefaultServer).Port);

			var gameConfigInstaller = ScriptableObject.CreateInstance<GameConfigInstaller>();
			gameConfigInstaller.GameConfig = GameConfig;
			var projectContext = new GameObject("ProjectContext").AddComponent<ProjectContext>();
			projectContext.ScriptableObjectInstallers.Add(gameConfigInstaller);
			projectContext.Install();

			SceneManager.SceneBuilder = Scenes.Build;
			SceneManager.LoadScene(GameConfig.Scenes[GameEnums.Scenes.Initialize]);
			Frames(1);
		}

		/// <summary>Runs frames at a steady pace, so that downloads have time to answer.</summary>
		public void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				EngineLoop.Frame();
				Thread.Sleep(5);
			}
		}

		/// <summary>Presses the active object of that name: its Button, else its click handlers; else the button of that title on the newest native popup.</summary>
		public bool Click(string name)
		{
			var target = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => Named(t, name)).Select(t => t.gameObject).FirstOrDefault(o => o.activeInHierarchy);
			if (target == null)
			{
				return AnswerPopup(name);
			}

			var button = target.GetComponent<Button>();
			if (button != null)
			{
				button.Press();
			}
			else
			{
				var eventData = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = target.transform.position };
				foreach (var handler in target.GetComponents<IPointerClickHandler>())
				{
					handler.OnPointerClick(eventData);
				}
			}
			Frames(1);
			return true;
		}

		// The newest native popup of the stand-in that has a button of that title (the rate prompt's: Remind, Rate, Decline).
		private bool AnswerPopup(string title)
		{
			var answered = (MNPopup.Showing.LastOrDefault()?.Press(title) ?? false) || (MNRateUsPopup.Showing.LastOrDefault()?.Press(title) ?? false);
			if (answered)
			{
				Frames(1);
			}
			return answered;
		}

		/// <summary>A name, or a path of names ("parent/child") for an object whose name is not unique.</summary>
		private static bool Named(Transform transform, string path)
		{
			var slash = path.LastIndexOf('/');
			return slash < 0 ? transform.name == path : transform.name == path.Substring(slash + 1) && transform.parent != null && Named(transform.parent, path.Substring(0, slash));
		}

		/// <summary>The app goes to the background (true) or comes back: OnApplicationPause on the active behaviours, as the engine sends it.</summary>
		public void Pause(bool paused)
		{
			foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				behaviour.GetType().GetMethod("OnApplicationPause", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(behaviour, new object[] { paused });
			}
			Frames(1);
		}

		public void Tap(float x, float y)
		{
			Input.SimulateTap(new Vector2(x, y));
			Frames(3);
		}

		/// <summary>Fingers down at the first points, moved over 10 frames to the second ones, lifted (a drag, a pinch).</summary>
		public void Touch(Vector2[] from, Vector2[] to)
		{
			Input.SimulateTouches(from, to, 10);
			Frames(13);
		}

		/// <summary>The active scene's name, then its active objects, indented by depth, with their texts; then the native popups showing.</summary>
		public IEnumerable<string> Describe()
		{
			yield return "scene " + SceneManager.GetActiveScene().name;
			var roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).OrderBy(t => t.name);
			foreach (var line in roots.SelectMany(root => Describe(root, 1)))
			{
				yield return line;
			}
			foreach (var popup in MNPopup.Showing.Cast<object>().Concat(MNRateUsPopup.Showing))
			{
				yield return "  popup " + popup;
			}
		}

		private static IEnumerable<string> Describe(Transform transform, int depth)
		{
			if (!transform.gameObject.activeInHierarchy)
			{
				yield break;
			}

			var text = transform.GetComponent<Text>();
			yield return new string(' ', depth * 2) + transform.name + (text != null && !string.IsNullOrEmpty(text.text) ? " \"" + text.text + "\"" : "");
			for (int i = 0; i < transform.childCount; i++)
			{
				foreach (var line in Describe(transform.GetChild(i), depth + 1))
				{
					yield return line;
				}
			}
		}

		/// <summary>Closes the game as the engine does: quit messages, then every object destroyed.</summary>
		public void Dispose()
		{
			Application.Quit();
			foreach (var transform in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
			{
				UnityEngine.Object.DestroyImmediate(transform.gameObject);
			}
			_server?.Dispose();
		}
	}
}
