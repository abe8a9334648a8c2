/*
 * Shows a booster offer panel for one of three boosters, where the player either watches a
 * rewarded ad or opens the paid subscription banner. OpenBanner checks the connection, stores the
 * item and both callbacks, opens the base banner, and shows the matching icon and localized texts.
 * A reward-ad click starts the ad with InvokeRewardCallbackAndCloseBanner as its callback, or,
 * when no ad can play, bounces the rewarded scroll snap to page 1 and back. A subscription click
 * hands off to the paid banner, and a successful result runs the buy callback. The blur overlay
 * follows the banner's open and close events.
 */
using Briralix.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;
namespace Briralix.Polygon2d
{
	public class UIBusterAddMenu : UIScrollSnapBanner
	{
		[SerializeField] private RectTransform _magicWandElem;
		[SerializeField] private RectTransform _allInElem;
		[SerializeField] private RectTransform _hintElem;
		[SerializeField] private Button _subscriptionButton;
		[SerializeField] private Image _subscriptionColoredBackground;
		[SerializeField] private Button _rewardAdsButton;
		[SerializeField] private Image _rewardAdsColoredBackground;
		[SerializeField] private ScrollSnapBase _rewardedScrollSnap;
		[SerializeField] private Text _nameBusterText;
		[SerializeField] private Text _descrBusterText;
		
		[Inject] private readonly AdsManager _adsManager;
		[Inject] private readonly UIPaidBannerManager _paidBanner;
		[Inject] private readonly UIBlackoutImage _blur;
		[Inject] private readonly LocalizationManager _localizationManager;
		[Inject] private readonly NativePopupManager _nativePopupManager;

		private GameEnums.SymbolItems _itemId;
		private Action _callback;
		private Action _buyCallback;
		private bool _hasBanner;
		/// <summary>
		/// Set when a purchase succeeds or OnBuySubscription runs, so that a later failed
		/// paid-banner result does not page this banner back.
		/// </summary>
		private bool _buing;
		protected override void Awake()
		{
			base.Awake();
			_rewardAdsButton.onClick.AddListener(OnRewardAdsClick);
			_subscriptionButton.onClick.AddListener(OnSubscriptionClick);
			OnOpen += OnOpenBanner;
			OnClose += OnCloseBanner;
			_rewardedScrollSnap.OnSelectionChangeEndEvent.AddListener(OnRewardSelectionChangeEndEvent);

			// Puts the reward-ad button first among its siblings and highlights only its
			// background, leaving the subscription background off.
			_rewardAdsButton.transform.SetSiblingIndex(0);
			_rewardAdsColoredBackground.enabled = true;
			_subscriptionColoredBackground.enabled = false;
		}
		public void OpenBanner(GameEnums.SymbolItems symbol, Action rewardCallback, Action buyCallback)
		{
			// When offline, the no-internet popup is shown and nothing is stored or opened, so
			// callbacks from an earlier opening stay in place.
			if (CheckInternet())
			{
				_itemId = symbol;
				_callback = rewardCallback;
				_buyCallback = buyCallback;
				base.OpenBanner();
				// A symbol other than these three leaves the icons and texts from the previous
				// opening unchanged.
				switch (symbol)
				{
					case GameEnums.SymbolItems.MagicWand:
						{
							_magicWandElem.gameObject.SetActive(true);
							_allInElem.gameObject.SetActive(false);
							_hintElem.gameObject.SetActive(false);
							_nameBusterText.text = _localizationManager.GetValue(LocalizationKey.magic_wand);
							// The description text is optional in the layout, so it is
							// null-checked while the name text is not.
							if (_descrBusterText != null) _descrBusterText.text = _localizationManager.GetValue(LocalizationKey.magic_wand_descr);
							break;
						}
					case GameEnums.SymbolItems.AllIn:
						{
							_magicWandElem.gameObject.SetActive(false);
							_allInElem.gameObject.SetActive(true);
							_hintElem.gameObject.SetActive(false);
							_nameBusterText.text = _localizationManager.GetValue(LocalizationKey.all_in);
							if (_descrBusterText != null) _descrBusterText.text = _localizationManager.GetValue(LocalizationKey.all_in_descr);
							break;
						}
					case GameEnums.SymbolItems.Hint:
						{
							_magicWandElem.gameObject.SetActive(false);
							_allInElem.gameObject.SetActive(false);
							_hintElem.gameObject.SetActive(true);
							_nameBusterText.text = _localizationManager.GetValue(LocalizationKey.hint);
							if (_descrBusterText != null) _descrBusterText.text = _localizationManager.GetValue(LocalizationKey.hint_descr);
							break;
						}
				}
			}
		}
		private bool CheckInternet()
		{
			if (!InternetManager.CheckInternetConnection())
			{
				_nativePopupManager.ShowPopup(LocalizationKey.no_internet_ads_title, LocalizationKey.no_internet_ads_message, LocalizationKey.ok);
				return false;
			}
			return true;
		}
		protected override void OnBuySubscription()
		{
			_buing = true;
			OnCloseClick();
		}
		private void OnRewardAdsClick()
		{
			AudioManager.PlayOneShot(GameEnums.Sounds.Button);
			// When an ad can play, the banner closes right away but the stored reward callback
			// stays, so the ad's callback can still grant the reward later.
			if (_adsManager.CanBoosterRewardAd())
			{
				AnalyticsManager.LogRewardedAdBooster(RuntimeGameConfig.ImageItemKey, _itemId.ToString(), UISymbolItem.LastColor);
				_adsManager.PlayBoosterRewardAd(InvokeRewardCallbackAndCloseBanner);
				CloseBanner();
			}
			else
			{
				// No ad is available, so the rewarded snap moves to page 1, and
				// OnRewardSelectionChangeEndEvent snaps it back to page 0 once it settles.
				_rewardedScrollSnap.ChangePage(1);
			}
		}
		protected virtual void InvokeRewardCallbackAndCloseBanner()
		{
			// The callback is cleared after running, so a repeated invocation grants the reward
			// only once.
			if (_callback != null)
			{
				_callback();
				_callback = null;
			}
			InvokeCallbackAndCloseBanner();
		}
		protected virtual void InvokePremiumCallbackAndCloseBanner()
		{
			if (_buyCallback != null)
			{
				_buyCallback();
				_buyCallback = null;
			}
			InvokeCallbackAndCloseBanner();
		}
		/// <summary>
		/// The reward and premium paths both finish here and close through OnCloseClick; subclasses
		/// can override this shared step.
		/// </summary>
		protected virtual void InvokeCallbackAndCloseBanner()
		{
			OnCloseClick();
		}
		private void OnSubscriptionClick()
		{
			AudioManager.PlayOneShot(GameEnums.Sounds.Button);
			// The base scroll snap shows page 2 while the paid banner is open. On a failed or
			// cancelled result it returns to _openedPage unless a purchase was already marked.
			_scrollSnap.ChangePage(2);
			_paidBanner.OpenBanner(
			(result) =>
			{
				if (result)
				{
					_buing = true;
					InvokePremiumCallbackAndCloseBanner();
				}
				else
				{
					if (!_buing)
					{
						_scrollSnap.ChangePage(_openedPage);
					}
				}
			}, GameEnums.BannerPlacements.boosters);
		}
		private void OnOpenBanner()
		{
			_blur.Activate();
		}
		private void OnCloseBanner()
		{
			_blur.Deactivate();
		}
		protected virtual void OnRewardSelectionChangeEndEvent(int page)
		{
			// Page 1 is only a transient bounce target from OnRewardAdsClick, so settling there
			// always returns to page 0.
			if (page == 1)
			{
				_rewardedScrollSnap.ChangePage(0);
			}
		}
	}
}
