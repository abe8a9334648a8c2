/*
 * Checks the settings page, remote config, analytics, notifications, cloud sync and save recovery
 * by scripting a GameRun with command strings and searching the text log each Run returns, and
 * sometimes the files under its DataPath. Each further Run on the same GameRun starts the game
 * again over the same data, so a later Run checks what an earlier one saved. Expected values are
 * read from the JSON resources copied next to the test assembly, so they follow the shipped
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Polygon2d.Tests
{
	/// <summary>The settings page, remote config and analytics, cloud sync and saved files, through the start.</summary>
	public class SettingsTests
	{
		// First start: consent, the tutorial picture, back to the list.
		private static readonly string[] ToTheList = { "frames 60", "click acceptWelcomeButton", "frames 150", "click backButton", "frames 150" };

		/// <summary>
		/// Puts the first-start steps in front of the given commands, so the test begins at the
		/// list with consent given and the tutorial left; Concat builds a new array and ToTheList
		/// itself is left as it is.
		/// </summary>
		private static string[] Then(params string[] commands)
		{
			return ToTheList.Concat(commands).ToArray();
		}

		/// <summary>
		/// The file must exist and hold a JSON object; the callers rely on JObject indexers giving
		/// null for an absent key.
		/// </summary>
		private static JObject Resource(string name)
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", name)));
		}

		[Fact]
		public void SettingsTogglesReachTheirListenersLastAcrossARestartAndThePrivacyLinkOpens()
		{
			using (var game = new GameRun())
			{
				var first = game.Run(Then("click settingsButton/button", "frames 30", "click greenModeToggler/button", "click syncEnableToggler/button", "frames 30",
					"click policyButton", "click contactUsButton", "click libraryButton/button", "frames 30"));
				Assert.Contains("Log event: settings_shown", first);
				// SyncEnableToggleSignal starts the cloud handler at once.
				Assert.Contains("PlayGamesPlatform Authenticate: True", first);
				// A key absent from the fetched remote config falls back to its default under
				// RemoteConfigs in GameConfig.json, so the expected link is the one the game would
				// use in either case.
				var privacy = (string)(Resource("RemoteConfig.json")["link_privacy_policy"] ?? Resource("GameConfig.json")["RemoteConfigs"]["link_privacy_policy"]);
				Assert.Contains("Application.OpenURL: " + privacy, first);
				Assert.Contains("Log event: contactUs_tapped", first);

				// Leaving the page saved the settings: green mode lowers the frame rate and sync starts with the game.
				var second = game.Run("frames 150");
				// Seeing 30 and never 60 shows green mode was saved when the page was left and
				// applied on the next start.
				Assert.Contains("SetFrameRate: 30", second);
				Assert.DoesNotContain("SetFrameRate: 60", second);
				Assert.Contains("PlayGamesPlatform Authenticate: True", second);
			}
		}

		[Fact]
		public void RemoteConfigValuesReachGameConfigAndTheSessionEventsAreLogged()
		{
			using (var game = new GameRun())
			{
				var first = game.Run("frames 60", "click acceptWelcomeButton", "frames 150");
				// Each fetched value (by its Firebase name) reaches GameConfig (by its config name); some differ from the defaults.
				var fetched = Resource("RemoteConfig.json");
				// Without at least one fetched value that differs from its default, the log checks
				// below could not tell a fetched value from a default one.
				Assert.Contains(fetched.Properties(), p => (string)p.Value != (string)Resource("GameConfig.json")["RemoteConfigs"][p.Name]);
				// RemoteConfigKeys maps each config name (Key) to its Firebase name (Value); a
				// config name whose Firebase name is absent from the fetched file is skipped.
				foreach (var pair in (JObject)Resource("GameConfig.json")["RemoteConfigKeys"])
				{
					if (fetched[(string)pair.Value] != null)
					{
						Assert.Contains("GetRemoteConfig: " + pair.Key + " = " + (string)fetched[(string)pair.Value], first);
					}
				}
				Assert.Contains("Log event: initialize", first);
				Assert.Contains("Log event: first_open_custom", first);
				Assert.Contains("Log event: tutor_step", first);

				var second = game.Run("frames 150");
				Assert.Contains("Log event: initialize", second);
				// Unlike initialize, which comes on every start, first_open_custom must appear
				// only on the very first start.
				Assert.DoesNotContain("Log event: first_open_custom", second);
			}
		}

		[Fact]
		public void TheListSchedulesTheDailyRewardAndRemoteNotificationsAndLeavingAPictureUnfinishedItsReminder()
		{
			using (var game = new GameRun())
			{
				game.Run("frames 60", "click acceptWelcomeButton", "frames 150");
				// Picture 1006 from its tile, one region of colour 1 filled, back to the list, the app to the background.
				var run = game.Run("frames 200", "click 1006_UIImagePoolItem/button", "frames 250", "tap 620 1040", "frames 330", "click UIViewerMenu/backButton",
					"frames 200", "pause");
				// Ids are taken in log order, so the Equal below checks order as well as content:
				// Range(8, 8) gives 8 to 15, doubled to 16, 18, up to 30, so 14 + 8 + 2 = 24 ids
				// in all.
				var ids = Regex.Matches(run, @"CreateNotification: id=(\d+),").Select(m => int.Parse(m.Groups[1].Value));
				// Days 1-14, every second day 16-30, the remote pushes from 1000 (pushes.json: one, due after the first start), the reminder.
				Assert.Equal(Enumerable.Range(1, 14).Concat(Enumerable.Range(8, 8).Select(day => 2 * day)).Append(1000).Append(1100), ids);
				// The old notifications must be cleared before the first new one is created.
				Assert.True(run.IndexOf("Clear local notifications") < run.IndexOf("CreateNotification: id=1,"));
			}
		}

		[Fact]
		public void SyncWithSignInRefusedReadsNoCloud()
		{
			using (var game = new GameRun())
			{
				// Environment variables are process-wide, so the value is removed in finally even
				// when an assertion fails.
				Environment.SetEnvironmentVariable("PLAY_GAMES_SIGN_IN", "refused");
				try
				{
					var run = game.Run(Then("click settingsButton/button", "frames 30", "click syncEnableToggler/button", "frames 30"));
					Assert.Contains("PlayGamesPlatform Authenticate: False", run);
					// Refused sign-in must also mean that no cloud records are read.
					Assert.DoesNotContain("AllRecords", run);
				}
				finally
				{
					Environment.SetEnvironmentVariable("PLAY_GAMES_SIGN_IN", null);
				}
			}
		}

		[Fact]
		public void TheSettingsBadgeShowsTheSupportDesksUnreadRepliesOnlyWhenThereAreSome()
		{
			using (var game = new GameRun())
			{
				var none = game.Run(Then("click settingsButton/button", "frames 30", "scene"));
				// The run held in none was made before this variable was set, so it shows the page
				// without unread replies.
				Environment.SetEnvironmentVariable("ZENDESK_UNREAD_REPLIES", "2");
				try
				{
					var two = game.Run("frames 150", "click settingsButton/button", "frames 30", "scene");
					Assert.Contains("zendeskMessagesCountText \"2\"", two);
				}
				finally
				{
					Environment.SetEnvironmentVariable("ZENDESK_UNREAD_REPLIES", null);
				}
				// shareButton shows the page was drawn, so the missing badge text is not just a
				// missing page.
				Assert.Contains("shareButton", none);
				Assert.DoesNotContain("zendeskMessagesCountText", none);
			}
		}

		[Fact]
		public void OnlyASupportNotificationOpensTheSupportRequestList()
		{
			// The handler must be set up before a notification is opened; ScreensShown is cleared
			// so only this test's screens are counted.
			InitializeManager.OneSignalSetup();
			ZendeskSDK.ZDKConfig.ScreensShown.Clear();
			OneSignal.OpenNotification("News", "New pictures", new Dictionary<string, object>());
			Assert.Empty(ZendeskSDK.ZDKConfig.ScreensShown);

			// Only the "zendesk" entry in the additional data sets this notification apart from
			// the first.
			OneSignal.OpenNotification("Support", "An answer to your request", new Dictionary<string, object> { { "zendesk", "1" } });
			Assert.Equal(new[] { "RequestList" }, ZendeskSDK.ZDKConfig.ScreensShown);
		}

		[Fact]
		public void ACorruptSaveIsReadFromItsPreviousCopy()
		{
			using (var game = new GameRun())
			{
				game.Run("frames 60", "click acceptWelcomeButton", "frames 150");
				// Only the primary save is overwritten with unreadable text; its previous copy
				// stays in place.
				File.WriteAllText(Path.Combine(game.DataPath, "data", "UserData.save"), "not a save");

				var second = game.Run("frames 150", "scene");
				Assert.Contains("Lost primary save file: UserData.save", second);
				// The copy still knows the tutorial was shown.
				Assert.Contains("scene MainMenu", second);
			}
		}

		[Fact]
		public void CloudSyncReadsProgressFromTheCloudAndSavesLocalProgressBack()
		{
			using (var game = new GameRun())
			{
				// Sync is turned on in this run, before the cloud file exists, so the next start
				// reads from the cloud.
				game.Run(Then("click settingsButton/button", "frames 30", "click syncEnableToggler/button", "frames 30", "click libraryButton/button", "frames 30"));

				// Progress of picture 1001 saved in the cloud from another device.
				var cloud = Path.Combine(game.DataPath, "savedgames");
				Directory.CreateDirectory(cloud);
				var progress = new ProgressImagesLocalModel.SavedImageModel { Timestamp = DateTime.UtcNow.Ticks };
				var data = new MemoryStream();
#pragma warning disable SYSLIB0011
				new BinaryFormatter().Serialize(data, progress);
#pragma warning restore SYSLIB0011
				// The cloud record is JSON wrapping the BinaryFormatter bytes of the progress;
				// TotalTimePlayed reuses the timestamp's ticks as a time span.
				File.WriteAllText(Path.Combine(cloud, "1001.save.json"), JsonConvert.SerializeObject(new { Filename = "1001.save", TotalTimePlayed = TimeSpan.FromTicks(progress.Timestamp), Data = data.ToArray() }));

				var second = game.Run("frames 150");
				Assert.Contains("OnReadProgress: 1001.save", second);
				Assert.True(File.Exists(Path.Combine(game.DataPath, "saves", "1001.save")));

				// The cloud lost it: the local progress is saved back.
				File.Delete(Path.Combine(cloud, "1001.save.json"));
				// With the cloud file deleted, this start finds local progress missing from the
				// cloud and must write 1001.save.json again.
				var third = game.Run("frames 150");
				Assert.Contains("SaveProgress: 1001", third);
				Assert.True(File.Exists(Path.Combine(cloud, "1001.save.json")));
			}
		}
	}
}
