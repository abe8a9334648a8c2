/*
 * A booster button that keeps a per-booster count persisted in RuntimeGameConfig.Boosters and
 * handles subscriptions and timed unlimited use. SetSymbol runs CheckCountAndAds, which seeds
 * unknown boosters with 3 and chooses the subscription, unlimited or normal display. It shows the
 * add button only when a booster rewarded ad can play. While unlimited use is active, Update
 * refreshes an HH:MM countdown. After expiry, once nothing blocks it and coloring has started,
 * Update clears the unlimited entry and may open an upsell banner capped per day.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d
{
	public class UIMagicCountItem : UIMagicItem, IDisposable
	{
		[SerializeField] protected Text _countText;
		[SerializeField] protected Button _addButton;
		[SerializeField] protected Text _timerText;

		[Inject] protected readonly RuntimeGameConfig _runtimeGameConfig;

		private bool _unlimBoosters;
		private DateTime _unlimBoostersTime;
		private bool _cancelUnlimForBooster;
		/// <summary>
		/// Incremented by sharing zoom-in and by shown ad banners, decremented by zoom-out finish
		/// and by hidden banners. The expiry upsell waits until it is back at 0.
		/// </summary>
		private int _canShownCancelUnlimForBooster;
		private bool _startColoring;
		private TimeSpan _lastUnlimTimeSpan;

		public override uint CurrentCount
		{
			get
			{
				// Outside the tutorial, unlimited or subscription reports 5 regardless of the
				// stored count. Inside the tutorial, the stored count is always used.
				if (!TutorialManager.Activate)
				{
					if (_unlimBoosters)
					{
						return 5;
					}
					if (_hasSubscription)
					{
						return 5;
					}
				}
				return _currentCount;
			}
			protected set
			{
				_currentCount = value;
				_countText.text = value.ToString();

				// The display always updates, but only outside the tutorial is the value written
				// to Boosters and saved, and every assignment triggers a save.
				if (!TutorialManager.Activate)
				{
					if (_runtimeGameConfig.Boosters.ContainsKey(_magicItem))
					{
						_runtimeGameConfig.Boosters[_magicItem] = value;
					}
					else
					{
						_runtimeGameConfig.Boosters.Add(_magicItem, value);
					}
					_runtimeGameConfig.SaveMagicItems();
				}
			}
		}
		/// <summary>
		/// Unlimited use counts only until expiry has been flagged. It then allows use at zero
		/// count and stops decrements.
		/// </summary>
		protected bool UnlimBoosters => _unlimBoosters && !_cancelUnlimForBooster;
		protected override bool CanUse => base.CanUse || UnlimBoosters;
		protected override bool CanDecrement => base.CanDecrement && !UnlimBoosters;

		protected override void Start()
		{
			base.Start();
			_addButton.onClick.AddListener(OnAddClick);
		}
		public override void SetSymbol(LayerSymbolItem symbol, int index, int count = 1)
		{
			base.SetSymbol(symbol, index, count);
			CheckCountAndAds();

			_signalBus.Subscribe<OnRewardedVideoLoadedSignal>(OnRewardedVideoLoaded);
			_signalBus.Subscribe<OnRewardedVideoShowSignal>(OnRewardedVideoShow);
			_signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
			_signalBus.Subscribe<OnSharingZoomoutFinishedSignal>(OnSharingZoomoutFinished);
			_signalBus.Subscribe<ScrollBannerViewSignal>(OnAdsBannerView);
			_signalBus.Subscribe<ContinueColoringImageSignal>(OnContinueColoringImage);
		}
		protected override void PlayViewerTween(PlayViewerTweenSignal signal)
		{
			// Remembers whether the full viewer tween played. Update requires this before it ends
			// unlimited use.
			_startColoring = signal.Full;
		}
		private void CheckCountAndAdsHasSubscription()
		{
			_unlimBoosters = false;
			_countText.transform.parent.gameObject.SetActive(false);
			DisableTimer();
		}
		private void CheckCountAndAdsHasUnlim()
		{
			_unlimBoosters = true;
			_cancelUnlimForBooster = false;
			// Expiry is stored in UTC and compared with UtcNow here, then converted to local time
			// because Update compares it with DateTime.Now.
			if (_runtimeGameConfig.MagicItemsUnlim.MagicItems[_magicItem] > DateTime.UtcNow)
			{
				_unlimBoostersTime = _runtimeGameConfig.MagicItemsUnlim.MagicItems[_magicItem].ToLocalTime();
				_countText.transform.parent.gameObject.SetActive(false);
				EnableTimer();
			}
			else
			{
				// The expiry has already passed, but _unlimBoosters stays true with cancellation
				// flagged, so Update still finishes the cleanup and may show the upsell banner.
				CheckCountAndAdsEndUnlim();
			}
		}
		private void CheckCountAndAdsEndUnlim()
		{
			_cancelUnlimForBooster = true;
			_runtimeGameConfig.MagicItemsUnlim.MagicItems.Remove(_magicItem);
			DisableTimer();
		}
		private void CheckCountAndAdsTutorial()
		{
			CurrentCount = 0;
			DisableTimer();
		}
		private void CheckCountAndAdsNonSubscription()
		{
			if (_runtimeGameConfig.Boosters.ContainsKey(_magicItem))
			{
				CurrentCount = _runtimeGameConfig.Boosters[_magicItem];
			}
			_countText.transform.parent.gameObject.SetActive(true);
			if (_runtimeGameConfig.MagicItemsUnlim.MagicItems.ContainsKey(_magicItem))
			{
				CheckCountAndAdsHasUnlim();
			}
			else
			{
				_unlimBoosters = false;
				_countText.transform.parent.gameObject.SetActive(true);
				DisableTimer();
			}
		}
		private void CheckCountAndAds()
		{
			if (!TutorialManager.Activate)
			{
				if (!_runtimeGameConfig.Boosters.ContainsKey(_magicItem))
				{
					// A booster seen for the first time outside the tutorial starts with 3 uses.
					_runtimeGameConfig.Boosters.Add(_magicItem, 3);
				}
				if (!_hasSubscription)
				{
					CheckCountAndAdsNonSubscription();
				}
				else
				{
					CheckCountAndAdsHasSubscription();
				}
			}
			else
			{
				CheckCountAndAdsTutorial();
			}

			// The add button is hidden in the tutorial, with a subscription, when offline or
			// during unlimited use; otherwise it appears only if a booster rewarded ad can play.
			if (TutorialManager.Activate || _hasSubscription || !InternetManager.CheckInternetConnection() || _unlimBoosters)
			{
				_addButton.gameObject.SetActive(false);
			}
			else
			{
				_addButton.gameObject.SetActive(_adsManager.CanBoosterRewardAd());
			}
		}
		public override void CanUseChecker(Action callback)
		{
			// When the booster cannot be used, the add flow opens instead of running the callback.
			if (!CanUse)
			{
				OnAddClick();
			}
			else { AdvancedMethods.SafeInvoke(callback); }
		}
		private void Update()
		{
			if (_unlimBoosters)
			{
				if (_cancelUnlimForBooster)
				{
					if (_canShownCancelUnlimForBooster == 0 && _startColoring)
					{
						_unlimBoosters = false;
						_runtimeGameConfig.MagicItemsUnlim.MagicItems.Remove(_magicItem);
						DisableTimer();
						CheckCountAndAds();
						// Daily cap example with a cap of 2: the first showing of the day resets
						// the count to 1, the second raises it to 2, and the third raises it to 3,
						// which exceeds 2, so it returns without opening the banner or saving.
						if (_runtimeGameConfig.MagicItemsUnlim.LastShowBannerDay == DateTime.Today.ToUniversalTime())
						{
							if (++_runtimeGameConfig.MagicItemsUnlim.CountShowBannerDay > _gameConfig.GetShowCanceledUnlimitedBoostersBannerPerDay)
							{
								return;
							}
						}
						else
						{
							_runtimeGameConfig.MagicItemsUnlim.LastShowBannerDay = DateTime.Today.ToUniversalTime();
							_runtimeGameConfig.MagicItemsUnlim.CountShowBannerDay = 1;
						}
						_paidBanner.OpenUnlimitedBoostersBanner((result) =>
						{
							CheckCountAndAds();
						}, GameEnums.BannerPlacements.unlimited_booster);
						_runtimeGameConfig.SaveMagicItems();
					}
				}
				else if (_unlimBoostersTime > DateTime.Now)
				{
					// One minute is added so the display rounds up. For example, 1:30:20 remaining
					// becomes 1:31:20 and shows "01:31"; whole days are not shown.
					TimeSpan remainTimeSpan = _unlimBoostersTime.AddMinutes(1) - DateTime.Now;
					// The text is rewritten only when the remaining time has moved by more than
					// 0.001 minutes, about 0.06 seconds.
					if (Math.Abs( _lastUnlimTimeSpan.TotalMinutes - remainTimeSpan.TotalMinutes) > .001f)
					{
						_lastUnlimTimeSpan = remainTimeSpan;
						_timerText.text = string.Format("{0:00}:{1:00}", remainTimeSpan.Hours, remainTimeSpan.Minutes);
					}
				}
				else
				{
					// The timer has expired. The cancellation branch above handles cleanup on
					// later frames.
					_cancelUnlimForBooster = true;
				}
			}
		}
		protected virtual void OnRewardedVideoLoaded()
		{
			if (!TutorialManager.Activate && !_iapManager.HasSubscription() && !_unlimBoosters)
			{
				_addButton.gameObject.SetActive(true);
			}
		}
		protected virtual void OnRewardedVideoShow()
		{
			if (!TutorialManager.Activate && !_iapManager.HasSubscription() && !_unlimBoosters)
			{
				_addButton.gameObject.SetActive(false);
			}
		}
		protected virtual void OnSharingZoomin()
		{
			_canShownCancelUnlimForBooster++;
		}
		protected virtual void OnSharingZoomoutFinished()
		{
			_canShownCancelUnlimForBooster--;
		}
		protected virtual void OnAdsBannerView(ScrollBannerViewSignal signal)
		{
			_canShownCancelUnlimForBooster += signal.Show ? 1 : -1;
		}
		protected virtual void OnContinueColoringImage(ContinueColoringImageSignal signal)
		{
			// Restarting an image re-reads counts and ad state.
			if (!signal.Continue)
			{
				CheckCountAndAds();
			}
		}
		protected override void OnBuySubscription()
		{
			base.OnBuySubscription();
			if (!TutorialManager.Activate)
			{
				_addButton.gameObject.SetActive(false);
				_countText.transform.parent.gameObject.SetActive(false);
				DisableTimer();
				_unlimBoosters = false;
			}
		}
		protected virtual void EnableTimer()
		{
			// The timer text is optional, and its grandparent object is what gets shown or hidden.
			if (_timerText != null)
			{
				_timerText.transform.parent.parent.gameObject.SetActive(true);
			}
		}
		protected virtual void DisableTimer()
		{
			if (_timerText != null)
			{
				_timerText.transform.parent.parent.gameObject.SetActive(false);
			}
		}
		protected override void LogUsed()
		{
			if (!TutorialManager.Activate)
			{
				AnalyticsManager.LogBoosterItemUse(RuntimeGameConfig.ImageItemKey, _magicItem.ToString(), UISymbolItem.LastColor);
			}
		}
		public void Dispose()
		{
			// Disabling the component stops Update, and with it the countdown and expiry handling.
			enabled = false;
		}
	}
}
