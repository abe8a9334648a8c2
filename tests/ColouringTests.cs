using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Xunit;

namespace Polygon2d.Tests
{
	/// <summary>
	/// Colouring a picture and the export tool, through the start. The viewer's camera starts at the origin, 187.5 pixels a unit
	/// (y up). picture_1 (the tutorial picture 1001, and 1005): colour 1 regions 1 (202, 1129) and 5 (540, 791); colour 2
	/// regions 2 (540, 1129) and 6 (877, 791); colour 3 region 3 (877, 1129); colour 4 region 4 (202, 791). picture_2
	/// (1006): colour 1 region 1 (620, 1040); colour 2 regions 2 (540, 1297) and 3 (540, 622); colour 3 regions 4
	/// (202, 960) and 5 (877, 960).
	/// </summary>
	public class ColouringTests
	{
		// A first start: the consent, then the tutorial picture; the next start opens the library.
		private static readonly string[] Start = { "frames 60", "click acceptWelcomeButton", "frames 150" };

		// On the next start: picture 1006 from its tile on the library's first page (colour 1 is chosen at the start).
		private static readonly string[] OpenTile = { "frames 200", "click 1006_UIImagePoolItem/button", "frames 250" };

		private static string RunOnTheNextStart(GameRun game, params string[] commands)
		{
			game.Run(Start);
			var output = game.Run(OpenTile.Concat(commands).ToArray());
			return output.Substring(output.IndexOf("Log event: coloring_start"));
		}

		[Fact]
		public void APictureOpensFromItsTileWithOneSymbolItemPerColour()
		{
			using (var game = new GameRun())
			{
				var picture = RunOnTheNextStart(game, "scene");

				Assert.Contains("scene Viewer", picture);
				Assert.Equal(5, Regex.Matches(picture, @"^    Region\d$", RegexOptions.Multiline).Count);
				Assert.Equal(new[] { "1", "2", "3" }, Numbers(picture));
				Assert.DoesNotContain("UI_ScrollRectOcclusion", picture);
			}
		}

		[Fact]
		public void ATapFillsOnlyARegionOfTheChosenColourAndTheFilledPictureShowsTheResult()
		{
			using (var game = new GameRun())
			{
				// Colour 2 is chosen once colour 1 is done: a tap on region 1, filled, does nothing; one on region 4 (colour
				// 3) fills nothing.
				var picture = RunOnTheNextStart(game, "tap 620 1040", "frames 40", "tap 620 1040", "frames 20", "tap 202 960", "frames 20", "scene", "tap 540 1297", "frames 40",
					"tap 540 622", "frames 60", "tap 202 960", "frames 40", "tap 877 960", "frames 250", "scene");

				Assert.Equal(new[] { "right", "wrong", "right", "right", "right", "right" }, Sounds(picture));
				Assert.Equal(new[] { "2", "3" }, Numbers(picture));
				Assert.Contains("Log event: coloring_complete", picture);
				Assert.Contains("PlayOneShot: thumbs_up", picture);
				Assert.Contains("titleText \"Finished!\"", picture.Substring(picture.LastIndexOf("scene Viewer")));
			}
		}

		[Fact]
		public void TapsWithNoColourChosenOrOffTheScreenFillNothing()
		{
			using (var game = new GameRun())
			{
				// The viewer's done button opens the result screen, which puts the chosen colour aside until "continue".
				// Zoomed in by the button, region 5 (colour 3: a wrong tap if it counted) lies off the screen at (1400, 960).
				var picture = RunOnTheNextStart(game, "click UIViewerMenu/okButton", "frames 60", "tap 620 1040", "frames 20", "click continueButton", "frames 80",
					"tap 620 1040", "frames 40", "click UIZoomingPanel/zoomInButton", "frames 40", "tap 1400 960", "frames 20");

				Assert.Equal(new[] { "right" }, Sounds(picture));
			}
		}

		[Fact]
		public void ProgressIsSavedAsItGoesAndOnLeavingAndReopeningThePictureRestoresIt()
		{
			using (var game = new GameRun())
			{
				var picture = RunOnTheNextStart(game, "tap 620 1040", "frames 330", "click UIViewerMenu/backButton", "frames 200", "scene",
					"click 1006_UIImagePoolItem/button", "frames 250", "scene");

				// The realtime save's screenshot, then the one on leaving.
				Assert.InRange(picture.IndexOf("SaveScreenshotImage: False"), 0, picture.IndexOf("SaveScreenshotImage: True"));
				Assert.True(File.Exists(Path.Combine(game.DataPath, "saves", "1006.save")));
				Assert.True(File.Exists(Path.Combine(game.DataPath, "screenshots", "user", "preview_blue.bytes")));
				var menu = picture.Substring(picture.IndexOf("scene MainMenu"));
				Assert.Contains("1006_UIImagePoolItem", Between(menu, "UIWorkHistoryTabPage", "UINewsTabPage"));
				Assert.Equal(new[] { "2", "3" }, Numbers(menu.Substring(menu.IndexOf("scene Viewer"))));

				// A tap on the continued picture adds this visit's colouring time to the time saved before.
				var saved = Path.Combine(game.DataPath, "saves", "1006.save");
				var before = Load<ProgressImagesLocalModel.SavedImageModel>(saved).Time;
				game.Run(OpenTile.Concat(new[] { "tap 540 1297", "frames 60", "click UIViewerMenu/backButton", "frames 200" }).ToArray());
				var after = Load<ProgressImagesLocalModel.SavedImageModel>(saved).Time;
				Assert.True(after > before + 5, after + " after " + before);
			}
		}

		[Fact]
		public void BoostersSpendTheirCountsAndFillAllIsOfferedOnlyPastTheProgressThreshold()
		{
			using (var game = new GameRun())
			{
				// The wand on region 2 fills both regions of colour 2 (2 of 5: fill-all stays shut); region 4 brings the
				// picture past half, where fill-all, having no count, opens the add menu. The device writes decimals with a
				// comma; the remote threshold "0.5" still reads as half.
				Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
				string picture;
				try
				{
					picture = RunOnTheNextStart(game, "click UIMagicWandItem/button", "frames 10", "tap 540 1297", "frames 60", "click UIMagicAllInItem/button",
						"frames 30", "scene", "tap 202 960", "frames 60", "click UIMagicHintItem/button", "frames 60", "click UIMagicAllInItem/button", "frames 30", "scene");
				}
				finally
				{
					Environment.SetEnvironmentVariable("LC_ALL", null);
				}

				var scenes = Regex.Split(picture, "^scene Viewer$", RegexOptions.Multiline);
				Assert.Equal(new[] { "1", "3" }, Numbers(scenes[1]));
				Assert.Contains("countText \"2\"", Between(scenes[1], "UIMagicWandItem", "UIMagicAllInItem"));
				Assert.DoesNotContain("nameBusterText \"", scenes[1]);
				Assert.Contains("countText \"2\"", Between(scenes[2], "UIMagicHintItem", "UIMagicWandItem"));
				Assert.Contains("nameBusterText \"Fill all\"", scenes[2]);
			}
		}

		[Fact]
		public void AWandWithATimedUnlimitedEntryShowsItsTimeAndIsNotSpent()
		{
			using (var game = new GameRun())
			{
				// An unlimited wand for two more hours in the saved boosters (as the store or a reward would leave them; the
				// counts are the new user's).
				game.Run(Start);
				var saved = Path.Combine(game.DataPath, "data", MagicItemsModel.FileName);
				var items = new MagicItemsModel();
				items.MagicItemsUnlim.MagicItems[GameEnums.SymbolItems.MagicWand] = DateTime.UtcNow.AddHours(2);
				Save(saved, items);
				var output = game.Run(OpenTile.Concat(new[] { "scene", "click UIMagicWandItem/button", "frames 10", "tap 540 1297", "frames 60" }).ToArray());

				var wand = Between(output.Substring(output.IndexOf("scene Viewer")), "UIMagicWandItem", "UIMagicAllInItem");
				Assert.Contains("timerText \"02:00\"", wand);
				Assert.DoesNotContain("countText", wand);
				Assert.Contains("Log event: booster_used", output);
				Assert.Equal(3u, Load<MagicItemsModel>(saved).MagicItems[GameEnums.SymbolItems.MagicWand]);
			}
		}

		// The cheer's fade-out is played from the end of its fade-in: it runs as the tween's own, so a stop stops it.
		[Fact]
		public void ATweenPlayedWhenAnotherEndsCanBeStopped()
		{
			var coroutines = new UnityEngine.GameObject("coroutines").AddComponent<Briralix.CoroutineManager>();
			var cheer = new UnityEngine.GameObject("cheer", typeof(UnityEngine.CanvasGroup));
			cheer.SetActive(false);
			var tween = cheer.AddComponent<UICanvasAlphaTween>();
			LibraryTests.Set(tween, "_obj", cheer.GetComponent<UnityEngine.CanvasGroup>());
			LibraryTests.Set(tween, "_finishValue", 0f);
			LibraryTests.Set(tween, "_time", 0.5f);
			LibraryTests.Set(tween, "_speedCurve", new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(0, 0, 1, 1), new UnityEngine.Keyframe(1, 1, 1, 1)));
			cheer.SetActive(true);
			try
			{
				tween.Play(true, coroutines, () => tween.Play(false, coroutines));
				UnityEngine.EngineLoop.RunFrames(20);
				Assert.True(tween.Active);
				tween.Stop();
				var alpha = cheer.GetComponent<UnityEngine.CanvasGroup>().alpha;
				UnityEngine.EngineLoop.RunFrames(5);
				Assert.Equal(alpha, cheer.GetComponent<UnityEngine.CanvasGroup>().alpha);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(cheer);
				UnityEngine.Object.DestroyImmediate(coroutines.gameObject);
			}
		}

		[Fact]
		public void PanPinchZoomButtonAndDoubleTapMoveTheCameraWithinItsLimits()
		{
			using (var game = new GameRun())
			{
				// (802, 960) is over region 5 (colour 3) until a drag of 200 pixels to the right brings region 1 (colour 1)
				// under it; the drag's own release fills nothing. A pinch that would zoom out further changes nothing
				// (region 2 stays at (740, 1297)). Zoomed in by the button, region 3 is at (941, 285). A double tap is the
				// second and third tap on an empty spot (the first one after a fill only restarts the count).
				var picture = RunOnTheNextStart(game, "tap 802 960", "frames 20", "drag 620 1040 820 1040", "frames 20", "tap 802 960", "frames 40",
					"pinch 340 1500 740 1500 340 1500 540 1500", "frames 20", "tap 740 1297", "frames 40",
					"click UIZoomingPanel/zoomInButton", "frames 40", "tap 941 285", "frames 40", "tap 604 1297", "tap 604 1297", "tap 604 1297", "frames 60");

				Assert.Equal(new[] { "wrong", "right", "right", "right" }, Sounds(picture));
				Assert.Contains("Log event: zooming_use", picture);
				Assert.Contains("Log event: double_tap", picture);
			}
		}

		[Fact]
		public void TheTutorialTakesItsStepsInOrderToTheFinishedPicture()
		{
			using (var game = new GameRun())
			{
				// A fill before the colour is picked is not the tutorial's next step. Then: pick colour 1, fill its two
				// regions, pick colour 2 and fill a region, the magic wand on colour 3, fill-all on colour 4.
				var output = game.Run(Start.Concat(new[]
				{
					"tap 202 1129", "frames 20", "click baseSymbolItem(Clone)/button", "frames 10", "tap 202 1129", "frames 30", "tap 540 791", "frames 90",
					"click baseSymbolItem(Clone)/button", "frames 10", "tap 540 1129", "frames 30", "click UIMagicWandItem/button", "frames 10",
					"tap 877 1129", "frames 60", "click UIMagicAllInItem/button", "frames 10", "tap 202 791", "frames 200", "scene"
				}).ToArray());

				Assert.Equal(10, Regex.Matches(output, "Log event: tutor_step").Count);
				Assert.Contains("Log event: tutor_completed", output);
				Assert.Equal("wrong", Sounds(output).First());
				Assert.Contains("titleText \"Finished!\"", output.Substring(output.LastIndexOf("scene Viewer")));
			}
		}

		[Fact]
		public void APictureThatDoesNotLoadIsDroppedAndLoadsAgainNextTime()
		{
			using (var game = new GameRun())
			{
				// The first start kept the tutorial picture's file (picture_1, also 1005's) in the cache; a bad copy there
				// does not load, is deleted, and the tile then downloads the picture again.
				game.Run(Start);
				var cached = Path.Combine(game.DataPath, "bundles", "images", "android", "picture_1.bundle");
				File.WriteAllText(cached, "not a picture");
				var failed = game.Run("frames 200", "click 1005_UIImagePoolItem/button", "frames 250", "scene");
				var again = game.Run("frames 200", "click 1005_UIImagePoolItem/button", "frames 250", "scene");

				Assert.Contains("Failed CreateObjectFromFile", failed);
				Assert.DoesNotContain("picture_1(Clone)", failed);
				Assert.Contains("picture_1.bundle", again);
				Assert.Contains("picture_1(Clone)", again);
			}
		}

		[Fact]
		public void OfflineAPictureThatIsNotOnTheDeviceShowsTheErrorPopupWhoseOkLeavesTheViewer()
		{
			using (var game = new GameRun())
			{
				// Without the tutorial picture's file (picture_1, also 1005's) and without internet, 1005 does not load.
				game.Run(Start);
				File.Delete(Path.Combine(game.DataPath, "bundles", "images", "android", "picture_1.bundle"));
				var output = game.Run("frames 200", "network off", "click 1005_UIImagePoolItem/button", "frames 200", "scene", "click OK", "frames 100", "scene");

				Assert.Contains("popup \"Error\" \"The picture could not be loaded.\" [OK]", output.Substring(output.IndexOf("scene Viewer")));
				Assert.StartsWith("scene MainMenu", output.Substring(output.LastIndexOf("scene ")));
			}
		}

		[Fact]
		public void TheExportToolWritesEachPicturesColourSummaryAndOpensTheNextPicture()
		{
			using (var game = new GameRun("export"))
			{
				// The tutorial picture is exported, then each picture of the list in turn.
				game.Run(Start.Append("frames 800").ToArray());
				var export = Path.Combine(game.DataPath, "export");

				Assert.Equal(Enumerable.Range(1001, 8).Select(id => id + ".info.json"), Directory.GetFiles(export, "*.json").Select(Path.GetFileName).OrderBy(f => f));
				Assert.Equal("{\"id\":\"1006\",\"colors\":3,\"elements\":5,\"properties\":{\"FFD64FFF\":1,\"F58FBFFF\":2,\"5CC26BFF\":2}}",
					File.ReadAllText(Path.Combine(export, "1006.info.json")));
			}
		}

#pragma warning disable SYSLIB0011
		// The game's saves are BinaryFormatter files.
		private static T Load<T>(string file)
		{
			using (var stream = File.OpenRead(file))
			{
				return (T)new BinaryFormatter().Deserialize(stream);
			}
		}

		private static void Save(string file, object model)
		{
			using (var stream = File.Create(file))
			{
				new BinaryFormatter().Serialize(stream, model);
			}
		}
#pragma warning restore SYSLIB0011

		private static string[] Sounds(string output)
		{
			return Regex.Matches(output, "PlayOneShot: coloring_(right|wrong)").Select(m => m.Groups[1].Value).ToArray();
		}

		// The colour numbers in the symbols panel of the first scene listing.
		private static string[] Numbers(string output)
		{
			return Regex.Matches(Between(output, "UISymbolsPanel", "UIViewerMenu"), "numberText \"(\\d)\"").Select(m => m.Groups[1].Value).ToArray();
		}

		private static string Between(string text, string from, string to)
		{
			var start = text.IndexOf(from);
			return text.Substring(start, text.IndexOf(to, start) - start);
		}
	}
}
