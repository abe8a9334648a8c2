using System;
using System.IO;
using Xunit;

namespace Polygon2d.Tests
{
	public class RewardTests
	{
		// The list's first start only sets the gift clock; two days later (the saved time moved back) the list gives boosters
		// and shows them as "+N", and the first press of its button turns to the second text (counted); a subscriber gets
		// none.
		[Fact]
		public void TheDailyGiftComesADayAfterTheLastOneButNotOnTheFirstRunNorToASubscriber()
		{
			using (var game = new GameRun())
			{
				game.Run("frames 60", "click acceptWelcomeButton", "frames 150");
				var first = game.Run("frames 150");
				Assert.Contains("Log event: library_shown", first);
				Assert.DoesNotContain("daily_bonus_get", first);

				AdsTests.EditUserData(game, data => data.LastDailyRewardTime = DateTime.Today.AddDays(-2).ToUniversalTime());
				var gift = game.Run("frames 150", "scene", "click getButton", "frames 30");
				Assert.Contains("Log event: daily_bonus_get", gift);
				Assert.Matches("countText \"\\+[12]\"", gift);
				Assert.Contains("daily_reward_count", File.ReadAllText(Path.Combine(game.DataPath, "PlayerPrefs.json")));

				AdsTests.EditUserData(game, data =>
				{
					data.LastDailyRewardTime = DateTime.Today.AddDays(-2).ToUniversalTime();
					data.Subscriptions["subscription_month"] = new UserDataModel.SubscriptionModel { Timestamp = DateTime.UtcNow, Time = TimeSpan.FromDays(30).TotalSeconds };
				});
				Assert.DoesNotContain("daily_bonus_get", game.Run("frames 150"));
			}
		}
	}
}
