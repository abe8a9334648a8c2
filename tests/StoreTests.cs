using System;
using System.IO;
using System.Linq;
using Briralix.Polygon2d;
using Polygon2d.Host;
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
		public void ARefusedPurchaseShowsTheErrorAndAPurchaseMadeToSucceedTurnsOnTheSubscription()
		{
			var data = Path.Combine(Path.GetTempPath(), "polygon2d-test-" + Guid.NewGuid().ToString("N"));
			using (GameRun.Lock())
			{
				var host = new GameHost();
				try
				{
					StoreStandIn.FailureReason = PurchaseFailureReason.PaymentDeclined;
					host.Start(data);
					host.Frames(60);
					host.Click("acceptWelcomeButton");
					host.Frames(150);

					Assert.True(host.Click("openAllButton"));
					host.Frames(30);
					Assert.True(host.Click("paidMonthButton"));
					host.Frames(60);
					var refused = string.Join("\n", host.Describe());
					Assert.Contains("errorPanel", refused);
					Assert.DoesNotContain("succcessfulPanel", refused);
					Assert.False(IAPManager.Instance.HasSubscription());
					Assert.Contains("nameText \"Locked\"", refused);
					host.Click("errorButton");
					host.Frames(30);

					StoreStandIn.SucceedNextPurchase("subscription_month");
					Assert.True(host.Click("openAllButton"));
					host.Frames(30);
					Assert.True(host.Click("paidMonthButton"));
					host.Frames(60);
					var bought = string.Join("\n", host.Describe());
					Assert.Contains("succcessfulPanel", bought);
					Assert.DoesNotContain("errorPanel", bought);
					Assert.True(IAPManager.Instance.HasSubscription());
					host.Click("successfulButton");
					host.Frames(30);
					Assert.DoesNotContain("nameText \"Locked\"", string.Join("\n", host.Describe()));
				}
				finally
				{
					host.Dispose();
					StoreStandIn.FailureReason = PurchaseFailureReason.UserCancelled;
					Directory.Delete(data, true);
				}
			}
		}
	}
}
