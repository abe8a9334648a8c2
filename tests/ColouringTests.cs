using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Polygon2d.Tests
{
	/// <summary>
	/// Colouring a picture (issue 9), through the start. The viewer's camera starts at the origin, 187.5 pixels a unit
	/// (y up). picture_1, the tutorial picture 1001: colour 1 regions 1 (202, 1129) and 5 (540, 791); colour 2 regions
	/// 2 (540, 1129) and 6 (877, 791); colour 3 region 3 (877, 1129); colour 4 region 4 (202, 791). picture_2, the
	/// next picture 1002: colour 1 region 1 (620, 1040); colour 2 regions 2 (540, 1297) and 3 (540, 622); colour 3
	/// regions 4 (202, 960) and 5 (877, 960).
	/// </summary>
	public class ColouringTests
	{
		private static readonly string[] Start = { "frames 60", "click acceptWelcomeButton", "frames 150" };

		// The tutorial's steps: pick colour 1, fill its two regions, pick colour 2 and fill a region, the magic wand on
		// colour 3, fill-all on colour 4.
		private static readonly string[] Tutorial = Start.Concat(new[]
		{
			"click baseSymbolItem(Clone)/button", "frames 10", "tap 202 1129", "frames 30", "tap 540 791", "frames 90",
			"click baseSymbolItem(Clone)/button", "frames 10", "tap 540 1129", "frames 30",
			"click UIMagicWandItem/button", "frames 10", "tap 877 1129", "frames 60",
			"click UIMagicAllInItem/button", "frames 10", "tap 202 791", "frames 200"
		}).ToArray();

		// After the tutorial, its result screen's next button opens the next picture (past the subscription offer).
		private static readonly string[] NextPicture = Tutorial.Concat(new[]
		{
			"click nextButton", "frames 30", "click UIPaidBanner(Clone)/closeButton", "frames 250"
		}).ToArray();

		[Fact]
		public void TheViewerLoadsThePictureAndListsOneSymbolItemPerColour()
		{
			using (var game = new GameRun())
			{
				var output = game.Run(Start.Append("scene").ToArray());

				Assert.Contains("scene Viewer", output);
				Assert.Equal(6, Regex.Matches(output, @"^    Region\d$", RegexOptions.Multiline).Count);
				Assert.Equal(new[] { "1", "2", "3", "4" }, Regex.Matches(output, "numberText \"(\\d)\"").Select(m => m.Groups[1].Value));
			}
		}

		[Fact]
		public void ATapFillsOnlyARegionOfTheChosenColourAndTheFilledPictureShowsTheResult()
		{
			using (var game = new GameRun())
			{
				// Colour 1 is chosen at the start and colour 2 once colour 1 is done: the tap on region 4 (colour 3)
				// fills nothing; the last fill completes the picture, which unlocks a tune before the result.
				var output = game.Run(NextPicture.Concat(new[]
				{
					"tap 620 1040", "frames 40", "tap 202 960", "frames 20", "scene", "tap 540 1297", "frames 40", "tap 540 622", "frames 60",
					"tap 202 960", "frames 40", "tap 877 960", "frames 250", "click unlockedOkButton", "frames 100", "scene"
				}).ToArray());

				var picture = output.Substring(output.IndexOf("Log event: coloring_start"));
				Assert.Equal(new[] { "right", "wrong", "right", "right", "right", "right" },
					Regex.Matches(picture, "PlayOneShot: coloring_(right|wrong)").Select(m => m.Groups[1].Value));
				Assert.Equal(new[] { "2", "3" }, Regex.Matches(Between(picture, "UISymbolsPanel", "UIViewerMenu"), "numberText \"(\\d)\"").Select(m => m.Groups[1].Value));
				Assert.Contains("Log event: coloring_complete", picture);
				Assert.Contains("titleText \"Finished!\"", picture.Substring(picture.LastIndexOf("scene Viewer")));
			}
		}

		[Fact]
		public void ProgressIsSavedAsItGoesAndOnLeavingWithItsScreenshot()
		{
			using (var game = new GameRun())
			{
				var output = game.Run(NextPicture.Concat(new[] { "tap 620 1040", "frames 330", "click UIViewerMenu/backButton", "frames 200", "scene" }).ToArray());

				var picture = output.Substring(output.IndexOf("Log event: coloring_start"));
				Assert.Contains("SaveScreenshotImage: False", picture.Substring(0, picture.IndexOf("click UIViewerMenu/backButton")));
				Assert.Contains("SaveScreenshotImage: True", picture);
				Assert.Contains("scene MainMenu", picture);
				Assert.True(File.Exists(Path.Combine(game.DataPath, "saves", "1002.save")));
				Assert.True(File.Exists(Path.Combine(game.DataPath, "screenshots", "user", "preview_green.bytes")));
			}
		}

		[Fact]
		public void BoostersSpendTheirCountsAndFillAllIsOfferedOnlyPastTheProgressThreshold()
		{
			using (var game = new GameRun())
			{
				// The wand on region 2 fills both regions of colour 2 (2 of 5: fill-all stays shut); region 4 brings the
				// picture past half, where fill-all, having no count, opens the add menu.
				var output = game.Run(NextPicture.Concat(new[]
				{
					"click UIMagicWandItem/button", "frames 10", "tap 540 1297", "frames 60", "click UIMagicAllInItem/button", "frames 30", "scene",
					"tap 202 960", "frames 60", "click UIMagicHintItem/button", "frames 60", "click UIMagicAllInItem/button", "frames 30", "scene"
				}).ToArray());

				var scenes = Regex.Split(output.Substring(output.IndexOf("Log event: coloring_start")), "^scene Viewer$", RegexOptions.Multiline);
				Assert.Equal(new[] { "1", "3" }, Regex.Matches(Between(scenes[1], "UISymbolsPanel", "UIViewerMenu"), "numberText \"(\\d)\"").Select(m => m.Groups[1].Value));
				Assert.Contains("countText \"2\"", Between(scenes[1], "UIMagicWandItem", "UIMagicAllInItem"));
				Assert.DoesNotContain("nameBusterText \"", scenes[1]);
				Assert.Contains("countText \"2\"", Between(scenes[2], "UIMagicHintItem", "UIMagicWandItem"));
				Assert.Contains("nameBusterText \"Fill all\"", scenes[2]);
			}
		}

		[Fact]
		public void PanPinchZoomButtonAndDoubleTapMoveTheCameraWithinItsLimits()
		{
			using (var game = new GameRun())
			{
				// (802, 960) is over region 5 (colour 3) until a drag of 200 pixels to the right brings region 1 (colour 1)
				// under it; the drag's own release fills nothing. A pinch that would zoom out further changes nothing
				// (region 2 stays at (740, 1297)). Zoomed in by the button, region 3 is at (941, 285) and region 5
				// off the screen at (1400, 960). A double tap is the second and third tap on an empty spot (the first
				// one after a fill only restarts the count).
				var output = game.Run(NextPicture.Concat(new[]
				{
					"tap 802 960", "frames 20", "drag 620 1040 820 1040", "frames 20", "tap 802 960", "frames 40",
					"pinch 340 1500 740 1500 340 1500 540 1500", "frames 20", "tap 740 1297", "frames 40",
					"click UIZoomingPanel/zoomInButton", "frames 40", "tap 941 285", "frames 40", "tap 1400 960", "frames 20",
					"tap 604 1297", "tap 604 1297", "tap 604 1297", "frames 60"
				}).ToArray());

				var picture = output.Substring(output.IndexOf("Log event: coloring_start"));
				Assert.Equal(new[] { "wrong", "right", "right", "right" }, Regex.Matches(picture, "PlayOneShot: coloring_(right|wrong)").Select(m => m.Groups[1].Value));
				Assert.Contains("Log event: zooming_use", picture);
				Assert.Contains("Log event: double_tap", picture);
			}
		}

		[Fact]
		public void TheTutorialTakesItsStepsInOrderToTheFinishedPicture()
		{
			using (var game = new GameRun())
			{
				// A fill before the colour is picked is not the tutorial's next step.
				var output = game.Run(Start.Concat(new[] { "tap 202 1129", "frames 20" }).Concat(Tutorial.Skip(Start.Length)).Append("scene").ToArray());

				Assert.Equal(10, Regex.Matches(output, "Log event: tutor_step").Count);
				Assert.Contains("Log event: tutor_completed", output);
				Assert.Equal("wrong", Regex.Match(output, "PlayOneShot: coloring_(right|wrong)").Groups[1].Value);
				Assert.Contains("titleText \"Finished!\"", output.Substring(output.LastIndexOf("scene Viewer")));
			}
		}

		private static string Between(string text, string from, string to)
		{
			var start = text.IndexOf(from);
			return text.Substring(start, text.IndexOf(to, start) - start);
		}
	}
}
