using System;
using System.IO;
using System.Linq;
using AppodealAds.Unity.Api;
using Briralix.Polygon2d;
using Polygon2d.Host;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Polygon2d.Tests
{
	public class StoreTests
	{
		// The paid banner of the tutorial picture, opened from the music menu's "unlock all": the store's prices (the billing
		// stand-in's, not the configured $4.99 and $1.99), also in the text's price placeholder, and a purchase the store
		// cancels unlocks nothing.
		[Fact]
		public void ThePaidBannerShowsTheStorePricesAndACancelledPurchaseUnlocksNothing()
		{
			using (var game = new GameRun())
			{
				var output = game.Run("frames 60", "click acceptWelcomeButton", "frames 150", "click openAllButton", "frames 30", "click openAllButton",
					"frames 30", "scene", "click paidMonthButton", "frames 60", "scene");
				var banner = output.Substring(output.IndexOf("Log event: Subscr_opened", StringComparison.Ordinal));
				// One paid banner at a time: the second request, made while it is open, is dropped.
				Assert.Equal(2, banner.Substring(0, banner.IndexOf("Subscr_tapped", StringComparison.Ordinal)).Split("Subscr_opened").Length);
				Assert.Contains("PriceText \"$2.99\"", banner);
				Assert.Contains("trialText \"7 days free, then $0.99 a week\"", banner);
				Assert.Contains("PurchaseFailureReason: UserCancelled", banner);
				Assert.DoesNotContain("ConfirmSubscription", banner);
				Assert.Contains("nameText \"Locked\"", banner.Substring(banner.LastIndexOf("scene Viewer", StringComparison.Ordinal)));
			}
		}
	}

	/// <summary>
	/// The one test that runs the game in this process: the billing stand-in answers unpaid, and only this test's own
	/// call (StoreStandIn.SucceedNextPurchase) makes a purchase succeed.
	/// </summary>
	public class PaidStoreTests
	{
		[Fact]
		public void OfflineRefusedUnknownAndSucceededPurchasesThenRestore()
		{
			using (var game = new GameRun())
			{
				// A first start: the content (paid items included) and the tutorial picture are saved.
				game.Run("frames 60", "click acceptWelcomeButton", "frames 150");
				using (GameRun.Lock())
				{
					var host = new GameHost();
					try
					{
						// No connection at this start: the store is not reached, the banner's buy buttons wait for it.
						StoreStandIn.FailureReason = PurchaseFailureReason.PaymentDeclined;
						Application.internetReachability = NetworkReachability.NotReachable;
						host.Start(game.DataPath);
						host.Frames(150);
						// The premium picture's banner needs the connection: its error popup instead.
						host.Click("flowers/button");
						host.Frames(60);
						Assert.True(host.Click("1004_UIImagePoolItem/button"));
						Assert.Single(MNPopup.Showing).Dismiss();
						// With remote no_reward_screen on and no rewarded video to play (ads off), the special banner (the selected one) instead.
						var config = Zenject.ProjectContext.Instance.Container.Resolve<GameConfig>();
						config.SetRemoteConfigValue("no_reward_screen", "1");
						config.SetRemoteConfigValue("disable_ads", "1");
						Assert.True(host.Click("1004_UIImagePoolItem/button"));
						host.Frames(30);
						var opened = Firebase.Analytics.FirebaseAnalytics.LoggedEvents.Last(e => e.Name == "Subscr_opened").Parameters;
						Assert.Equal(new[] { "selected_banner", "premium_image" }, opened.Take(2).Select(p => p.Value));
						Assert.Empty(MNPopup.Showing);
						host.Click("selectedBanner/CloseButton");
						config.SetRemoteConfigValue("no_reward_screen", "0");
						config.SetRemoteConfigValue("disable_ads", "0");
						host.Click("shapes/button");
						host.Frames(60);
						Assert.True(host.Click("1005_UIImagePoolItem/button"));
						host.Frames(150);
						host.Click("openAllButton");
						host.Frames(30);
						Assert.False(Button("paidMonthButton").interactable);
						host.Click("paidBanner/CloseButton");
						// Nor is a rewarded video offered for a booster.
						Assert.False(host.Click("UIMagicHintItem/addButton"));
						Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
						host.Frames(160);
						Assert.True(Button("paidMonthButton").interactable);

						// A rewarded video closed before its end gives no booster.
						var hints = UnityEngine.Object.FindObjectOfType<UIMagicHintItem>().transform.Find("count/countText").GetComponent<UnityEngine.UI.Text>();
						var count = hints.text;
						Appodeal.WatchRewardedToEnd = false;
						host.Click("UIMagicHintItem/addButton");
						host.Frames(30);
						Assert.True(host.Click("UIBusterAddMenu/rewardAdsButton"));
						host.Frames(90);
						Assert.Equal(count, hints.text);

						// Refused by the store: the error result, nothing unlocked.
						Buy(host, "paidMonthButton");
						var refused = string.Join("\n", host.Describe());
						Assert.Contains("errorPanel", refused);
						Assert.DoesNotContain("succcessfulPanel", refused);
						Assert.Contains("nameText \"Locked\"", refused);
						Assert.False(IAPManager.Instance.HasSubscription());
						host.Click("errorButton");

						// A product id the store does not know (the paid items changed since the store started): nothing is bought.
						var year = RuntimeGameConfig.Instance.PaidItems.Items["subscription_year"].StoreId;
						year.Android = "subscription_unknown";
						StoreStandIn.SucceedNextPurchase("subscription_unknown");
						Buy(host, "paidYearButton");
						Assert.DoesNotContain("succcessfulPanel", string.Join("\n", host.Describe()));
						year.Android = "subscription_year";
						host.Click("paidBanner/CloseButton");

						// Made to succeed by this test: the success result, then the subscription unlocks the music.
						StoreStandIn.SucceedNextPurchase("subscription_month");
						Buy(host, "paidMonthButton");
						var bought = string.Join("\n", host.Describe());
						Assert.Contains("succcessfulPanel", bought);
						Assert.DoesNotContain("errorPanel", bought);
						Assert.True(IAPManager.Instance.HasSubscription());
						host.Click("successfulButton");
						host.Frames(30);
						Assert.DoesNotContain("nameText \"Locked\"", string.Join("\n", host.Describe()));

						// Restore: with the local record gone, the store's receipt gives the subscription back.
						RuntimeGameConfig.Instance.Subscriptions.Clear();
						IAPManager.RestorePurchases();
						Assert.True(IAPManager.Instance.HasSubscription());
						Assert.True(RuntimeGameConfig.Instance.Subscriptions["restore"].Time > TimeSpan.FromDays(27).TotalSeconds);

						// The subscriber's list: the premium picture opens without its banner and without an ad; boosters unlimited.
						var ads = Appodeal.ShownAds.Count;
						host.Click("backButton");
						host.Frames(150);
						host.Click("flowers/button");
						host.Frames(60);
						Assert.True(host.Click("1004_UIImagePoolItem/button"));
						host.Frames(150);
						Assert.Equal("1004", RuntimeGameConfig.ImageItemKey);
						Assert.Equal(ads, Appodeal.ShownAds.Count);
						Assert.False(UnityEngine.Object.FindObjectOfType<UIMagicHintItem>().transform.Find("count").gameObject.activeSelf);
					}
					finally
					{
						host.Dispose();
						StoreStandIn.FailureReason = PurchaseFailureReason.UserCancelled;
						Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
						Appodeal.WatchRewardedToEnd = true;
					}
				}
			}
		}

		private static UnityEngine.UI.Button Button(string name)
		{
			return UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().First(b => b.name == name);
		}

		private static void Buy(GameHost host, string button)
		{
			host.Click("openAllButton");
			host.Frames(30);
			Assert.True(host.Click(button));
			host.Frames(60);
		}
	}
}
