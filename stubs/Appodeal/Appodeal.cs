// Stand-in for Appodeal ads (AppodealAds.Unity.Api): no real ads. Ads of the initialised types load on the next frame (and again after each show);
// show calls the registered listeners: shown at once, then finished/closed on the next frame. Shows are kept in ShownAds; WatchRewardedToEnd = false makes a rewarded video close unfinished.
using System;
using System.Collections.Generic;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
	public static class Appodeal
	{
		public const int NONE = 0;
		public const int INTERSTITIAL = 3;
		public const int BANNER = 4;
		public const int BANNER_BOTTOM = 8;
		public const int BANNER_TOP = 16;
		public const int REWARDED_VIDEO = 128;

		public enum LogLevel
		{
			None,
			Debug,
			Verbose
		}

		public static readonly List<KeyValuePair<int, string>> ShownAds = new List<KeyValuePair<int, string>>();
		public static readonly List<KeyValuePair<double, string>> TrackedPurchases = new List<KeyValuePair<double, string>>();
		public static bool WatchRewardedToEnd = true;
		public static double RewardAmount = 1;
		public static bool BannerShown { get; private set; }

		private static int _loaded;
		private static IInterstitialAdListener _interstitialListener;
		private static IRewardedVideoAdListener _rewardedListener;

		/// <summary>
		/// In this stub appKey and hasConsent are ignored and nothing is fetched, unlike the SDK.
		/// The interstitial, banner and rewarded bits of adTypes simply count as loaded a frame
		/// later.
		/// </summary>
		public static void initialize(string appKey, int adTypes, bool hasConsent)
		{
			EngineLoop.Later(() => Load(adTypes & (INTERSTITIAL | BANNER | REWARDED_VIDEO)));
		}

		/// <summary>
		/// These setters have empty bodies here, whereas the SDK applies each setting.
		/// </summary>
		public static void setTesting(bool test) { }
		public static void setLogLevel(LogLevel logging) { }
		public static void disableLocationPermissionCheck() { }
		public static void disableWriteExternalStoragePermissionCheck() { }
		public static void muteVideosIfCallsMuted(bool value) { }
		public static void setTabletBanners(bool value) { }
		public static void setBannerBackground(bool value) { }
		public static void setSmartBanners(bool value) { }
		public static void setBannerAnimation(bool value) { }
		public static void disableNetwork(string network) { }

		public static void setInterstitialCallbacks(IInterstitialAdListener listener)
		{
			_interstitialListener = listener;
		}

		public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
		{
			_rewardedListener = listener;
		}

		public static bool isLoaded(int adTypes)
		{
			var kind = Kind(adTypes);
			return kind != NONE && (_loaded & kind) == kind;
		}

		public static bool canShow(int adTypes, string placement)
		{
			// The placement is ignored here, while the SDK also checks the placement's settings.
			return isLoaded(adTypes);
		}

		public static bool show(int adTypes, string placement)
		{
			if (!isLoaded(adTypes))
			{
				return false;
			}
			ShownAds.Add(new KeyValuePair<int, string>(adTypes, placement));
			var kind = Kind(adTypes);
			// A banner is only flagged as shown here; nothing is drawn and no banner listener is
			// called.
			if (kind == BANNER)
			{
				BannerShown = true;
				return true;
			}
			_loaded &= ~kind;
			if (kind == INTERSTITIAL)
			{
				_interstitialListener?.onInterstitialShown();
				EngineLoop.Later(() =>
				{
					_interstitialListener?.onInterstitialClosed();
					EngineLoop.Later(() => Load(INTERSTITIAL));
				});
			}
			else
			{
				_rewardedListener?.onRewardedVideoShown();
				var finished = WatchRewardedToEnd;
				EngineLoop.Later(() =>
				{
					if (finished)
					{
						_rewardedListener?.onRewardedVideoFinished(RewardAmount, placement);
					}
					_rewardedListener?.onRewardedVideoClosed(finished);
					EngineLoop.Later(() => Load(REWARDED_VIDEO));
				});
			}
			return true;
		}

		public static void hide(int adTypes)
		{
			if (Kind(adTypes) == BANNER)
			{
				BannerShown = false;
			}
		}

		public static void trackInAppPurchase(double amount, string currency)
		{
			TrackedPurchases.Add(new KeyValuePair<double, string>(amount, currency));
		}

		private static int Kind(int adTypes)
		{
			return (adTypes & (BANNER | BANNER_BOTTOM | BANNER_TOP)) != 0 ? BANNER : adTypes & (INTERSTITIAL | REWARDED_VIDEO);
		}

		private static void Load(int adTypes)
		{
			_loaded |= adTypes;
			if ((adTypes & INTERSTITIAL) != 0)
			{
				_interstitialListener?.onInterstitialLoaded(false);
			}
			if ((adTypes & REWARDED_VIDEO) != 0)
			{
				_rewardedListener?.onRewardedVideoLoaded(false);
			}
		}
	}
}
