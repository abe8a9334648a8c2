/*
 * Tests the game's library side in two ways. The first tests drive a whole game through GameRun
 * with scripted commands and check the text it prints: scene listings, request logs and event
 * logs. Successive Run calls on one GameRun are successive starts that share its DataPath, so
 * saves and cached files from one start are there at the next. The later tests build single models
 * and managers directly, filling their private fields through Set. Between cuts a scene listing
 * down to the part between two node names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Briralix;
using Briralix.Polygon2d;
using Xunit;

namespace Polygon2d.Tests
{
	/// <summary>
	/// Content from the game server, the library screens and back navigation, through the start; then the rules
	/// they rest on.
	/// </summary>
	public class LibraryTests
	{
		// The first start: consent, the tutorial picture, the device's back key to the list.
		private static readonly string[] ToList = { "frames 60", "click acceptWelcomeButton", "frames 150", "key Escape", "frames 200" };

		[Fact]
		public void ContentIsDownloadedOnceThenReadBackFromTheSavesAndTheCacheAlsoWithoutInternet()
		{
			using (var game = new GameRun())
			{
				// The first start downloads the content; the second reads it back; the third does
				// the same with the network turned off.
				var first = game.Run(ToList);
				var second = game.Run("frames 150", "scene");
				var offline = game.Run("network off", "frames 150", "scene");

				Assert.Contains("Loaded CategoriesModel", first);
				Assert.Contains("db/preview_blue.bytes", first);
				// The second start loads nothing new: no categories load and no .bytes file is
				// fetched, yet the listing still shows the category and the tile.
				Assert.DoesNotContain("Loaded CategoriesModel", second);
				Assert.DoesNotContain(".bytes", second);
				// Offline no request is even tried, so the content can only come from the saves
				// and the cache.
				Assert.DoesNotContain("GetRequestCoroutine", offline);
				foreach (var output in new[] { second, offline })
				{
					Assert.Contains("nameText \"Flowers\"", output);
					Assert.Contains("1006_UIImagePoolItem", output);
				}
			}
		}

		[Fact]
		public void WhenTheFirstServerAnswersWithAnErrorTheContentComesFromTheNext()
		{
			using (var game = new GameRun())
			{
				// The saved server list, as the game keeps it, gets a first server that answers "404 Not Found".
				game.Run(ToList);
				// The server list saved by the first start is rewritten before the second start
				// reads it.
				var path = Path.Combine(game.DataPath, "data", "Servers.save");
#pragma warning disable SYSLIB0011
				ServersModel servers;
				using (var stream = File.OpenRead(path))
				{
					servers = (ServersModel)new BinaryFormatter().Deserialize(stream);
				}
				// Inserting at index 0 makes the bad server the first one tried.
				servers.Servers.Insert(0, "http://127.0.0.1:8765/missing");
				using (var stream = File.Create(path))
				{
					new BinaryFormatter().Serialize(stream, servers);
				}
#pragma warning restore SYSLIB0011

				var output = game.Run("frames 150", "scene");

				// The bad server's versions.json request fails, and the next server in the list is
				// asked for the same path.
				Assert.Contains("Error: GetRequestCoroutine -> NetworkError -> url = http://127.0.0.1:8765/missing/db/versions.json", output);
				Assert.Contains("GetRequestCoroutine: http://127.0.0.1:8765/db/versions.json", output);
				Assert.Contains("1006_UIImagePoolItem", output);
			}
		}

		// The content's category "birds" names no picture that exists, so it gets no page.
		[Fact]
		public void TheLibraryHasAPageOfTilesForEachCategoryThatHasPicturesAndTheTabButtonsPage()
		{
			using (var game = new GameRun())
			{
				var output = game.Run(ToList.Concat(new[] { "click flowers/button", "frames 30", "scene", "click dailyButton/button", "frames 30" }).ToArray());

				// The four leading spaces match the top-level nodes of the listing, so the cut
				// ends at the daily page's own node. The last MainMenu listing is the one taken
				// after the flowers tab.
				var library = Between(output.Substring(output.LastIndexOf("scene MainMenu")), "    UILibraryTabPage", "    UIDailyTabPage");
				// The categories come in listing order; "birds" is not among them.
				Assert.Equal(new[] { "New", "Bonus", "Animals", "Flowers", "Shapes" }, Regex.Matches(library, "nameText \"(\\w+)\"").Select(m => m.Groups[1].Value));
				// After the flowers tab, the tiles before basePage are 1004, then 1003.
				Assert.Equal(new[] { "1004", "1003" }, Regex.Matches(Between(library, "pagesRoot", "basePage"), "(\\d+)_UIImagePoolItem").Select(m => m.Groups[1].Value));
				// daily_shown is logged by the daily button pressed after the last listing, so it
				// is searched for from that listing on.
				Assert.Contains("Log event: daily_shown", output.Substring(output.LastIndexOf("scene MainMenu")));
			}
		}

		[Fact]
		public void TheDailyTabListsTheDailyPicturesUnderAHeaderForEachMonthBelowTheCalendar()
		{
			using (var game = new GameRun())
			{
				var output = game.Run(ToList.Concat(new[] { "click dailyButton/button", "frames 30", "scene" }).ToArray());

				var daily = Between(output.Substring(output.LastIndexOf("scene MainMenu")), "    UIDailyTabPage", "    UIWorkHistoryTabPage");
				// The calendar heading is the current month's name, formatted with the invariant
				// culture so the machine's language cannot change it.
				Assert.Contains("monthNumText \"" + DateTime.Now.ToString("MMMM", CultureInfo.InvariantCulture) + "\"", daily);
				// The daily tiles come newest first, and each month header follows the same order.
				Assert.Equal(new[] { "1008", "1007" }, Regex.Matches(daily, "(\\d+)_UIDailyImageItem").Select(m => m.Groups[1].Value));
				Assert.Equal(new[] { "December '26", "November '26" }, Regex.Matches(daily, "label \"([^\"]+)\"").Select(m => m.Groups[1].Value));
			}
		}

		[Fact]
		public void MyWorksListsAColouredPictureUntilCompletedOnesAreHiddenAndNewsAndGamesAreListed()
		{
			using (var game = new GameRun())
			{
				// The tutorial coloured to the end (see ColouringTests), closed to the list.
				var output = game.Run(
					"frames 60", "click acceptWelcomeButton", "frames 150",
					"click baseSymbolItem(Clone)/button", "frames 10", "tap 202 1129", "frames 30", "tap 540 791", "frames 90",
					"click baseSymbolItem(Clone)/button", "frames 10", "tap 540 1129", "frames 30",
					"click UIMagicWandItem/button", "frames 10", "tap 877 1129", "frames 60",
					"click UIMagicAllInItem/button", "frames 10", "tap 202 791", "frames 200", "click closeTutorialButton", "frames 200", "scene",
					"click newsButton/button", "click settingsButton/button", "frames 20", "click hideCompletedToggler/button", "frames 30", "scene");

				// menu runs from the first MainMenu listing up to the last one, taken before the
				// completed pictures are hidden; hidden is the last listing.
				var menu = output.Substring(output.IndexOf("scene MainMenu"), output.LastIndexOf("scene MainMenu") - output.IndexOf("scene MainMenu"));
				var hidden = output.Substring(output.LastIndexOf("scene MainMenu"));
				Assert.Contains("1001_UIImagePoolItem", Between(menu, "    UIWorkHistoryTabPage", "    UINewsTabPage"));
				Assert.DoesNotContain("1001_UIImagePoolItem", Between(hidden, "    UIWorkHistoryTabPage", "    UINewsTabPage"));
				Assert.Equal(new[] { "news_1", "news_2" }, Regex.Matches(Between(menu, "    UINewsTabPage", "    UISettingsMenu"), "(\\w+)_UINewsItem").Select(m => m.Groups[1].Value));
				// The badge is a child line under newsButton. It is there before the news tab is
				// opened and gone after.
				Assert.Matches("newsButton\n +badge", menu);
				Assert.DoesNotMatch("newsButton\n +badge", hidden);
				Assert.Equal(new[] { "game_1", "game_2" }, Regex.Matches(Between(menu, "    UIOurGamesList", "    UISharingMenu"), "(\\w+)_UIOurGameItem").Select(m => m.Groups[1].Value));
			}
		}

		[Fact]
		public void BackLeavesAPictureForTheSceneItWasOpenedFrom()
		{
			using (var game = new GameRun())
			{
				// The device's back key leaves the tutorial picture; the viewer's back button a picture opened from the list.
				var output = game.Run("frames 60", "click acceptWelcomeButton", "frames 150", "scene", "key Escape", "frames 200", "scene",
					"click 1005_UIImagePoolItem/button", "frames 200", "scene", "click UIViewerMenu/backButton", "frames 200", "scene");

				// The scene listings show the order Viewer, MainMenu, Viewer, MainMenu, so each
				// back press returns to the scene the picture was opened from.
				Assert.Equal(new[] { "Viewer", "MainMenu", "Viewer", "MainMenu" }, Regex.Matches(output, "^scene (\\w+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
			}
		}

		[Fact]
		public void ASectionIsOutdatedByANewerServerVersionAndMostSectionsAlsoByASaveOfAnotherAppVersion()
		{
			var images = new ImagesModel();
			var categories = new CategoriesModel();
			// Both sections get timestamp 100; the first argument is passed as null.
			images.SetTimestamp(null, 100);
			categories.SetTimestamp(null, 100);

			// A server version above the saved one (101 > 100) outdates the section; an equal one
			// does not.
			Assert.True(images.NeedUpdate(101));
			Assert.False(images.NeedUpdate(100));
			// An AppVersion of "0.9" outdates images at the same server version but not
			// categories, which still follow a newer server version.
			images.AppVersion = categories.AppVersion = "0.9";
			Assert.True(images.NeedUpdate(100));
			Assert.False(categories.NeedUpdate(100));
			Assert.True(categories.NeedUpdate(101));
		}

		[Fact]
		public void ChangeServerMovesToAnotherServerOnlyWhenTheListHasOne()
		{
			var runtimeGameConfig = new RuntimeGameConfig();
			// The list holds only the current server, so there is no other server to move to.
			Set(runtimeGameConfig, "_servers", new ServersModel { Servers = new List<string> { "http://127.0.0.1:8765" } });
			var databaseManager = new DatabaseManager();
			Set(databaseManager, "_runtimeGameConfig", runtimeGameConfig);
			RuntimeGameConfig.Server = "http://127.0.0.1:8765";

			bool? changed = null;
			var change = databaseManager.ChangeServer(result => changed = result);
			// The coroutine is run to its end by hand, with no engine loop, so its callback has
			// run before the asserts.
			while (change.MoveNext())
			{
			}

			Assert.False(changed);
			Assert.Equal("http://127.0.0.1:8765", RuntimeGameConfig.Server);
		}

		[Fact]
		public void WithEveryDownloadSlotTakenTheWaitingFilesStartInPriorityOrder()
		{
			using (GameRun.Lock())
			using (new GameServer.ContentServer(GameServer.ContentServer.DefaultRoot, 8765))
			{
				// A fresh data path holds no cached files, so all three requests must be
				// downloaded.
				UnityEngine.Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "polygon2d-test-" + Guid.NewGuid().ToString("N"));
				var host = new UnityEngine.GameObject("coroutines");
				var config = UnityEngine.ScriptableObject.CreateInstance<GameConfig>();
				// One download slot: the second and third files wait in the queue.
				config.DownloadQueueCount = 1;
				config.Timeouts = new GameDictionaries.TimeoutsDictionary();
				config.StreamingFiles = new List<string>();
				var storage = new StorageManager();
				Set(storage, "_gameConfig", config);
				Set(storage, "_runtimeGameConfig", new RuntimeGameConfig());
				Set(storage, "_coroutineManager", host.AddComponent<CoroutineManager>());
				RuntimeGameConfig.Server = "http://127.0.0.1:8765";

				// The first file takes the only slot; of the two that wait, the asset goes before the picture.
				var order = new List<string>();
				foreach (var (priority, file) in new[] { (GameEnums.FileDownloadPriority.Cache, "preview_red.bytes"), (GameEnums.FileDownloadPriority.Image, "preview_green.bytes"), (GameEnums.FileDownloadPriority.Asset, "preview_blue.bytes") })
				{
					// The callback records the file name, or "none" when the bytes come back
					// empty.
					storage.GetFile(priority, "queue", file, false, bytes => order.Add(bytes.Length > 0 ? file : "none"));
				}
				// Frames are run until all three callbacks have arrived, with at most 2000 frames
				// and short sleeps for the downloads. A run that times out records fewer than
				// three and fails the assert.
				for (var frame = 0; frame < 2000 && order.Count < 3; frame++)
				{
					UnityEngine.EngineLoop.Frame();
					System.Threading.Thread.Sleep(5);
				}

				// Red took the slot first; of the waiting files, blue (Asset) starts before green
				// (Image).
				Assert.Equal(new[] { "preview_red.bytes", "preview_blue.bytes", "preview_green.bytes" }, order);
				UnityEngine.Object.DestroyImmediate(host);
				// The temporary data path is deleted recursively.
				Directory.Delete(UnityEngine.Application.persistentDataPath, true);
			}
		}

		[Fact]
		public void TheBackButtonActsOnTheTopHandlerAndAHandlerBelowFirstClosesTheOnesAbove()
		{
			var host = new UnityEngine.GameObject("coroutines");
			var manager = new BackButtonManager();
			Set(manager, "_coroutineManager", host.AddComponent<CoroutineManager>());
			var calls = new List<string>();
			object menu = new object(), window = new object(), popup = new object();
			// Handlers stack in the order they are added: menu at the bottom, popup at the top.
			manager.AddAction(() => calls.Add("menu"), menu);
			manager.AddAction(() => calls.Add("window"), window);
			manager.AddAction(() => calls.Add("popup"), popup);

			// The asserts show that after removing window, pressing back for window still runs
			// popup first and then window.
			manager.RemoveAction(window);
			Assert.True(manager.HasAction(popup));
			manager.OnClick(window);

			Assert.Equal(new[] { "popup", "window" }, calls);
			Assert.True(manager.HasAction(menu));
			// menu, the last handler left, stays registered after RemoveAction.
			manager.RemoveAction(menu);
			Assert.True(manager.HasAction(menu));
			UnityEngine.Object.DestroyImmediate(host);
		}

		[Fact]
		public void ABackButtonThatNeedsTwoPressesActsOnlyWhenBothComeWithinItsTimeout()
		{
			var coroutines = new UnityEngine.GameObject("coroutines").AddComponent<CoroutineManager>();
			var button = new UnityEngine.GameObject("quitButton", typeof(UnityEngine.UI.Button));
			// The object stays inactive until the private fields are set, because Unity runs a
			// component's enabling code only once its object is active.
			button.SetActive(false);
			var quit = button.AddComponent<UIPressBackToQuit>();
			Set(quit, "_button", button.GetComponent<UnityEngine.UI.Button>());
			Set(quit, "_countClickToAction", 2);
			Set(quit, "_coroutineManager", coroutines);
			button.SetActive(true);
			var press = button.GetComponent<UnityEngine.UI.Button>().onClick;
			var quits = 0;
			Action counted = () => quits++;
			// Quits are counted through Application.quitting.
			UnityEngine.Application.quitting += counted;
			try
			{
				// A single press followed by 40 frames does not quit: its timeout passes before a
				// second press.
				press.Invoke();
				UnityEngine.EngineLoop.RunFrames(40);
				Assert.Equal(0, quits);
				// Two presses back to back quit once.
				press.Invoke();
				press.Invoke();
				UnityEngine.EngineLoop.RunFrames(40);
				Assert.Equal(1, quits);
				// After acting, the count starts again: one press alone does nothing.
				press.Invoke();
				UnityEngine.EngineLoop.RunFrames(40);
				Assert.Equal(1, quits);
			}
			finally
			{
				UnityEngine.Application.quitting -= counted;
				UnityEngine.Object.DestroyImmediate(button);
				UnityEngine.Object.DestroyImmediate(coroutines.gameObject);
			}
		}

		/// <summary>
		/// Writes a private instance field by reflection; ColouringTests uses it too. A wrong field
		/// name makes GetField return null, and the call then throws NullReferenceException.
		/// </summary>
		internal static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>
		/// Returns the text from the first start marker, included, up to the first end marker after
		/// it, excluded. If either marker is missing, Substring throws ArgumentOutOfRangeException.
		/// </summary>
		private static string Between(string text, string start, string end)
		{
			var from = text.IndexOf(start);
			return text.Substring(from, text.IndexOf(end, from) - from);
		}
	}
}
