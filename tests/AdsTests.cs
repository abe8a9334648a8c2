using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace Polygon2d.Tests
{
	public class AdsTests
	{
		// The saved user data, as the game keeps it, changed between two starts (a day passing, a subscription bought).
		internal static void EditUserData(GameRun game, Action<UserDataModel> edit)
		{
			var path = Path.Combine(game.DataPath, "data", "UserData.save");
#pragma warning disable SYSLIB0011
			var formatter = new BinaryFormatter();
			UserDataModel data;
			using (var stream = File.OpenRead(path))
			{
				data = (UserDataModel)formatter.Deserialize(stream);
			}
			edit(data);
			using (var stream = File.Create(path))
			{
				formatter.Serialize(stream, data);
			}
#pragma warning restore SYSLIB0011
		}

		// The first picture opened shows no interstitial (remote config shown_first_inter = 0); leaving the picture and opening
		// the next one do; a rewarded video watched to the end from the booster menu adds boosters (3 + 3 hints).
		[Fact]
		public void InterstitialsShowBetweenScreensAfterTheFirstPictureAndAWatchedRewardedVideoAddsBoosters()
		{
			using (var game = new GameRun())
			{
				game.Run("frames 60", "click acceptWelcomeButton", "frames 150");
				var output = game.Run("frames 150", "click 1006_UIImagePoolItem/button", "frames 150", "click UIMagicHintItem/addButton", "frames 30",
					"click UIBusterAddMenu/rewardAdsButton", "frames 90", "scene", "click backButton", "frames 150", "click 1006_UIImagePoolItem/button", "frames 150");
				var first = output.IndexOf("Log event: coloring_start", StringComparison.Ordinal);
				Assert.DoesNotContain("PlayInterstitial", output.Substring(0, first));
				Assert.Contains("ShowBanner: HasBannerView = True", output.Substring(0, first));
				Assert.Contains("Log event: reward_GET_BOOSTER_success", output);
				Assert.Contains("countText \"6\"", output);
				var leave = output.IndexOf("PlayInterstitial: 3 2", first, StringComparison.Ordinal);
				Assert.True(leave > 0);
				Assert.Contains("PlayInterstitial: 3 1", output.Substring(leave));
				Assert.Contains("onInterstitialShown", output.Substring(leave));
			}
		}

		// Past the day's limit of rewarded picture unlocks (remote config image_unlock_reward_limit_per_day = 5), the premium
		// picture's banner plays no video and opens nothing.
		[Fact]
		public void NoRewardedUnlockPastTheDailyLimit()
		{
			using (var game = new GameRun())
			{
				game.Run("frames 60", "click acceptWelcomeButton", "frames 150");
				EditUserData(game, data =>
				{
					data.RewardedLimit.Timestamp = DateTime.Today;
					data.RewardedLimit.SetValue(GameEnums.RemoteConfigs.image_unlock_reward_limit_per_day, 5);
				});
				var output = game.Run("frames 150", "click flowers/button", "frames 60", "click 1004_UIImagePoolItem/button", "frames 60", "scene",
					"click UIPremiumImageBanner(Clone)/rewardAdsButton", "frames 150");
				Assert.Contains("timerText", output);
				Assert.DoesNotContain("rewardImage_tapped", output);
				Assert.DoesNotContain("coloring_start", output);
			}
		}

		// A subscriber's start loads no ads; once the subscription has run out (saved start + period in the past) they load.
		[Fact]
		public void NoAdsLoadForASubscriberUntilTheSubscriptionExpires()
		{
			using (var game = new GameRun())
			{
				game.Run("frames 60", "click acceptWelcomeButton", "frames 150");
				EditUserData(game, data => data.Subscriptions["subscription_month"] = new UserDataModel.SubscriptionModel { Timestamp = DateTime.UtcNow.AddDays(-1), Time = TimeSpan.FromDays(30).TotalSeconds });
				var subscriber = game.Run("frames 150");
				Assert.Contains("library_shown", subscriber);
				Assert.DoesNotContain("onInterstitialLoaded", subscriber);
				Assert.Contains("ShowBanner: HasBannerView = False", subscriber);
				Assert.DoesNotContain("ShowBanner: HasBannerView = True", subscriber);

				EditUserData(game, data => data.Subscriptions["subscription_month"].Timestamp = DateTime.UtcNow.AddDays(-31));
				Assert.Contains("onInterstitialLoaded", game.Run("frames 150"));
			}
		}
	}
}
