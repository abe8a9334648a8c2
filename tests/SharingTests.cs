using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Briralix.Polygon2d;
using StbImageSharp;
using UnityEngine;
using Xunit;
using Zenject;

namespace Polygon2d.Tests
{
	/// <summary>
	/// The start to the second finished picture (the taps of ColouringTests): the tutorial picture, its result screen's
	/// next button, then picture 1002 coloured to the end; this second completion unlocks a tune, whose popup shows first.
	/// </summary>
	internal static class SecondPicture
	{
		public static readonly string[] ToTheUnlockedTune =
		{
			"frames 60", "click acceptWelcomeButton", "frames 150",
			"click baseSymbolItem(Clone)/button", "frames 10", "tap 202 1129", "frames 30", "tap 540 791", "frames 90",
			"click baseSymbolItem(Clone)/button", "frames 10", "tap 540 1129", "frames 30",
			"click UIMagicWandItem/button", "frames 10", "tap 877 1129", "frames 60",
			"click UIMagicAllInItem/button", "frames 10", "tap 202 791", "frames 200",
			"click nextButton", "frames 30", "click UIPaidBanner(Clone)/closeButton", "frames 250",
			"tap 620 1040", "frames 40", "tap 540 1297", "frames 40", "tap 540 622", "frames 60", "tap 202 960", "frames 40", "tap 877 960", "frames 250"
		};
	}

	public class SharingTests
	{
		// The result screen of the tutorial picture (the viewer's done button): the shared and the saved image are the
		// screenshot with the configured watermark (a magenta strip) in its bottom-right corner, as the user has no
		// subscription; "close tutorial" then leaves for the gallery, where the share-the-app popup shares the app's text.
		[Fact]
		public void TheResultScreenSharesAndSavesTheWatermarkedScreenshotThenGoesToTheGallery()
		{
			using (var game = new GameRun())
			{
				var output = game.Run("frames 60", "click acceptWelcomeButton", "frames 150", "click okButton", "frames 60",
					"click nativeShareButton/button", "frames 30", "click saveImageButton/button", "frames 80", "click closeTutorialButton", "frames 150", "scene",
					"click UIShareApp/openButton", "frames 40", "click UIShareApp/shareButton", "frames 10");

				var shared = Path.Combine(game.DataPath, "shared", "0001_native");
				Assert.Contains("mime: image/png", File.ReadAllText(Path.Combine(shared, "share.txt")));
				var saved = ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(game.DataPath, "gallery", "Polygon2d", "1001.png")), ColorComponents.RedGreenBlue);
				Assert.True(File.Exists(Path.Combine(shared, "1001.jpg")));
				Assert.True(IsMagenta(saved, saved.Width - 10, saved.Height - 8));
				Assert.False(IsMagenta(saved, 10, saved.Height - 8));
				Assert.False(IsMagenta(saved, saved.Width - 10, saved.Height - 30));
				Assert.Contains("scene MainMenu", output);
				Assert.Contains("body: Colour pictures with me: https://example.com/app\n", File.ReadAllText(Path.Combine(game.DataPath, "shared", "0002_native", "share.txt")));
			}
		}

		// The result screen of a finished picture records the replay of its colouring (3.5 s: over 100 frames at 30 a
		// second) and shares and saves that video; its close button then leaves for the gallery.
		[Fact]
		public void TheFinishedPicturesReplayIsRecordedAndTheVideoSharedAndSaved()
		{
			using (var game = new GameRun())
			{
				var output = game.Run(SecondPicture.ToTheUnlockedTune.Concat(new[]
				{
					"click unlockedOkButton", "frames 300", "click nativeShareButton/button", "frames 30", "click saveImageButton/button", "frames 80",
					"click UISharingMenu/closeButton", "frames 400", "scene"
				}).ToArray());

				var video = output.Split('\n').Single(l => l.StartsWith("VideoCallback: path = ")).Substring("VideoCallback: path = ".Length).Trim();
				Assert.StartsWith(game.DataPath, video);
				Assert.True(int.Parse(File.ReadAllText(video).Split(", ")[1].Split(' ')[0]) > 100);
				var shared = Path.Combine(game.DataPath, "shared", "0001_native");
				Assert.Contains("mime: video/mp4", File.ReadAllText(Path.Combine(shared, "share.txt")));
				Assert.Equal(File.ReadAllText(video), File.ReadAllText(Path.Combine(shared, Path.GetFileName(video))));
				Assert.Equal(File.ReadAllText(video), File.ReadAllText(Path.Combine(game.DataPath, "gallery", "Polygon2d", "1002.mp4")));
				Assert.Contains("scene MainMenu", output);
			}
		}

		// Leaving the result screen while the replay is being recorded (here for the next picture) stops the replay's
		// recording first, so no video reaches the sharing.
		[Fact]
		public void LeavingTheResultScreenDuringTheReplayCancelsTheRecording()
		{
			using (var game = new GameRun())
			{
				var output = game.Run(SecondPicture.ToTheUnlockedTune.Concat(new[] { "click unlockedOkButton", "frames 50", "click nextButton", "frames 30" }).ToArray());

				var result = output.Substring(output.IndexOf("Log event: shareScr_opened", StringComparison.Ordinal));
				var stop = result.IndexOf("AudioSource.PlayOneShot: button\nStopRecording: IsRecording = True\n", StringComparison.Ordinal);
				Assert.InRange(result.IndexOf("StartRecording: IsRecording = False", StringComparison.Ordinal), 0, stop);
				Assert.False(Directory.Exists(Path.Combine(game.DataPath, "shared")));
			}
		}

		// The watermark goes into the bottom-right corner, pixel for pixel, and the pixels under it come back on removal.
		[Fact]
		public void TheWatermarkIsStampedInTheBottomRightCornerAndRemovedAgain()
		{
			var go = new GameObject("watermark");
			try
			{
				var element = go.AddComponent<UIWatermarkElement>();
				var target = Filled(16, 16, new Color32(255, 255, 255, 255));
				Assert.True(element.AddWatermark(target, Filled(4, 3, new Color32(255, 0, 0, 255))));
				var stamped = target.GetPixels32();
				for (int i = 0; i < stamped.Length; i++)
				{
					Assert.Equal(i % 16 >= 12 && i / 16 < 3 ? 0 : 255, (int)stamped[i].g);
				}

				Assert.True(element.DeleteWatermark(target));
				Assert.All(target.GetPixels32(), c => Assert.Equal(255, (int)c.g));
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(go);
			}
		}

		// Saving and Instagram sharing go on only with the gallery permission: denied, or refused when asked, ends with
		// false (the settings dialog) and saves nothing; granted when asked saves, then ends with true.
		[Theory]
		[InlineData(NativeGallery.Permission.Denied, NativeGallery.Permission.Granted, false)]
		[InlineData(NativeGallery.Permission.ShouldAsk, NativeGallery.Permission.Denied, false)]
		[InlineData(NativeGallery.Permission.ShouldAsk, NativeGallery.Permission.Granted, true)]
		public void TheGalleryPermissionDecidesWhetherTheImageIsSaved(NativeGallery.Permission current, NativeGallery.Permission answer, bool saved)
		{
			var check = typeof(UISharingMenu).GetMethod("CheckWritePermission", BindingFlags.NonPublic | BindingFlags.Static);
			var steps = "";
			NativeGallery.CurrentPermission = current;
			NativeGallery.RequestAnswer = answer;
			try
			{
				check.Invoke(null, new object[] { (Action<Action>)(done => { steps += "save "; done(); }), (Action<bool>)(result => steps += result) });
			}
			finally
			{
				NativeGallery.CurrentPermission = NativeGallery.Permission.Granted;
				NativeGallery.RequestAnswer = NativeGallery.Permission.Granted;
			}
			Assert.Equal(saved ? "save True" : "False", steps);
		}

		// The replay recorder: one recording at a time, its start reported a frame later with the watermark canvas on for
		// users without a subscription, the file it writes handed to the stop callback a frame after stopping (watermark
		// off again); stopping with nothing recorded answers null at once.
		[Fact]
		public void TheRecorderRecordsOneVideoAtATimeAndHandsOnItsFile()
		{
			var data = Path.Combine(Path.GetTempPath(), "polygon2d-test-" + Guid.NewGuid().ToString("N"));
			Application.persistentDataPath = data;
			var cameraObject = new GameObject("VideoCamera");
			var coroutineObject = new GameObject("CoroutineManager");
			try
			{
				var container = new DiContainer();
				var videoCamera = cameraObject.AddComponent<VideoCamera>();
				var watermark = cameraObject.transform.Find("watermarkCanvas").gameObject;
				container.BindInstance(videoCamera);
				container.BindInstance(ScriptableObject.CreateInstance<GameConfig>());
				container.BindInstance(coroutineObject.AddComponent<Briralix.CoroutineManager>());
				container.BindInterfacesAndSelfTo<VideoRecorder>().AsSingle();
				var recorder = container.Resolve<VideoRecorder>();

				var started = false;
				Assert.True(recorder.StartRecording(new Vector2Int(64, 64), true, ok => started = ok));
				Assert.False(recorder.StartRecording(new Vector2Int(64, 64), true, ok => Assert.Fail("a second recording")));
				EngineLoop.RunFrames(3);
				Assert.True(started);
				Assert.True(watermark.activeSelf);

				string path = null;
				recorder.StopRecording(p => path = p);
				Assert.Null(path);
				EngineLoop.RunFrames(2);
				Assert.True(File.Exists(path));
				Assert.StartsWith(data, path);
				Assert.False(watermark.activeSelf);

				path = "none";
				recorder.StopRecording(p => path = p);
				Assert.Null(path);
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(cameraObject);
				UnityEngine.Object.DestroyImmediate(coroutineObject);
				if (Directory.Exists(data))
				{
					Directory.Delete(data, true);
				}
			}
		}

		private static Texture2D Filled(int width, int height, Color32 color)
		{
			var texture = new Texture2D(width, height);
			texture.SetPixels32(Enumerable.Repeat(color, width * height).ToArray());
			return texture;
		}

		// Pixels as stored (top row first), so the texture's bottom rows are the image's last rows.
		private static bool IsMagenta(ImageResult image, int x, int y)
		{
			var i = (y * image.Width + x) * 3;
			return image.Data[i] > 200 && image.Data[i + 1] < 60 && image.Data[i + 2] > 200;
		}
	}
}
