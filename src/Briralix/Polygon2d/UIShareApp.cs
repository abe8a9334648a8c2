/*
 * A banner offering to share the app. Opening dims the screen with the blackout's raw image and
 * plays the background tween forward; closing reverses both.
 */
using Briralix.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
	public class UIShareApp : UIScrollSnapBanner
	{
		[SerializeField]
		private Button _shareButton;
		[SerializeField]
		private IUITweener _backgroundTeener;

		[Inject]
		private LocalizationManager _localizationManager;
		[Inject]
		private UIBlackoutImage _blur;

		protected override void Awake()
		{
			base.Awake();

			_shareButton.onClick.AddListener(OnShareClick);

			OnOpen += OnOpenBanner; 
			OnClose += OnCloseBanner;
		}

		private void OnOpenBanner()
		{
			_blur.ActivateOnlyRaw();
			_backgroundTeener.Play(true, _coroutineManager);
		}
		private void OnCloseBanner()
		{
			_blur.DeactivateOnlyRaw(false);
			_backgroundTeener.Play(false, _coroutineManager);
		}

		private void OnShareClick()
		{
			AudioManager.PlayOneShot(GameEnums.Sounds.Button);
			// Shares the localized text with remote-config values filled in, titled with the
			// localized app name, then logs the click.
			NativeShare.Share(ILocalizationWrapper.ReplaceRemoteConfigValues(_localizationManager.GetValue(LocalizationKey.share_app)), null, null, _localizationManager.GetValue(LocalizationKey.app_title), "text/html", true, "Select sharing app");
			AnalyticsManager.LogSharingAppClick();
		}
	}
}
