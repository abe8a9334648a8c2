// Stand-in for Appodeal ads (AppodealAds.Unity.Common): the listener interfaces the ad service calls back.
namespace AppodealAds.Unity.Common
{
	public interface IBannerAdListener
	{
		void onBannerLoaded(bool isPrecache);
		void onBannerFailedToLoad();
		void onBannerShown();
		void onBannerClicked();
		void onBannerExpired();
	}

	public interface IInterstitialAdListener
	{
		void onInterstitialLoaded(bool isPrecache);
		void onInterstitialFailedToLoad();
		void onInterstitialShown();
		void onInterstitialClosed();
		void onInterstitialClicked();
		void onInterstitialExpired();
	}

	public interface IRewardedVideoAdListener
	{
		void onRewardedVideoLoaded(bool precache);
		void onRewardedVideoFailedToLoad();
		void onRewardedVideoShown();
		void onRewardedVideoFinished(double amount, string name);
		void onRewardedVideoClosed(bool finished);
		void onRewardedVideoExpired();
		void onRewardedVideoClicked();
	}
}
