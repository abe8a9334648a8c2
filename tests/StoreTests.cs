using System;
using System.IO;
using System.Linq;
using Briralix.Polygon2d;
using Polygon2d.Host;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Polygon2d.Tests
{
	public class StoreTests
	{
		// The paid banner of the tutorial picture, opened from the music menu's "unlock all": the store's prices
		// (the billing stand-in's, not the configured $4.99), and a purchase the store cancels unlocks nothing.
		[Fact]
		public void ThePaidBannerShowsTheStorePricesAndACancelledPurchaseUnlocksNothing()
		{
			using (var game = new GameRun())
			{
				var output = game.Run("frames 60", "click acceptWelcomeButton", "frames 150", "click openAllButton", "frames 30", "scene",
					"click paidMonthButton", "frames 60", "scene");
				var banner = output.Substring(output.IndexOf("Log event: Subscr_opened", StringComparison.Ordinal));
				Assert.Contains("PriceText \"$2.99\"", banner);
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
				// A first start that loads the content (paid items included) and stops at the consent window.
				game.Run("frames 60");
				using (GameRun.Lock())
				{
					var host = new GameHost();
					try
					{
						// No connection at this start: the store is not reached, the banner's buy buttons wait for it.
						StoreStandIn.FailureReason = PurchaseFailureReason.PaymentDeclined;
						Application.internetReachability = NetworkReachability.NotReachable;
						host.Start(game.DataPath);
						host.Frames(60);
						host.Click("acceptWelcomeButton");
						host.Frames(150);
						host.Click("openAllButton");
						host.Frames(30);
						Assert.False(Button("paidMonthButton").interactable);
						host.Click("CloseButton");
						Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
						host.Frames(160);
						Assert.True(Button("paidMonthButton").interactable);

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
						host.Click("CloseButton");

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
					}
					finally
					{
						host.Dispose();
						StoreStandIn.FailureReason = PurchaseFailureReason.UserCancelled;
						Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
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
