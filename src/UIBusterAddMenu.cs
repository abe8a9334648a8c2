/*
 * Banner offering one booster (all-in, magic wand or hint) either for watching a rewarded ad or
 * through a subscription. OpenBanner first checks the connection; when offline it only shows a
 * native popup. Otherwise it stores the booster and both callbacks, opens the banner through the
 * base class, and shows the matching icon and localized texts. The ad path starts the ad and
 * closes the banner at once, and the ad's completion later runs the reward callback. The
 * subscription path scrolls to page 2 and hands off to the paid-banner manager, whose result
 * either runs the buy callback or returns to the opened page. Blur follows the base OpenEvent and
 * CloseEvent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIBusterAddMenu : UIScrollSnapBanner
{
    [SerializeField]
    private RectTransform _magicWandElem;

    [SerializeField]
    private RectTransform _allInElem;

    [SerializeField]
    private RectTransform _hintElem;

    [SerializeField]
    private Button _subscriptionButton;

    [SerializeField]
    private Image _subscriptionColoredBackground;

    [SerializeField]
    private Button _rewardAdsButton;

    [SerializeField]
    private Image _rewardAdsColoredBackground;

    [SerializeField]
    private ScrollSnapBase _rewardedScrollSnap;

	[SerializeField]
	private Text _nameBusterText;

	[SerializeField]
	private Text _descrBusterText;

    [Inject]
    private readonly AdsManager _adsManager;

    [Inject]
    private readonly UIPaidBannerManager _paidBanner;

    [Inject]
    private readonly UIBlackoutImage _blur;

    [Inject]
    private readonly LocalizationManager _localicationManager;

    [Inject]
    private readonly NativePopupManager _nativePopupManager;

    private GameEnums.SymbolItems _itemId;
    private Action _callback;
    private Action _buyCallback;

    private bool _hasBanner;

    /// <summary>
    /// Puts the reward-ad button first among its siblings and highlights its background rather than
    /// the subscription one.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _rewardAdsButton.onClick.AddListener(OnRewardAdsClick);
        _subscriptionButton.onClick.AddListener(OnSubscriptionClick);
        OpenEvent += OnOpenBanner;
        CloseEvent += OnCloseBanner;
        _rewardedScrollSnap.OnSelectionChangeEndEvent.AddListener(OnRewardSelectionChangeEndEvent);

        _rewardAdsButton.transform.SetSiblingIndex(0);
        _rewardAdsColoredBackground.enabled = true;
        _subscriptionColoredBackground.enabled = false;
    }

    public void OpenBanner(GameEnums.SymbolItems symbol, Action rewardCallback, Action buyCallback)
    {
        if (CheckInternet())
        {
            _itemId = symbol;
            _callback = rewardCallback;
            _buyCallback = buyCallback;
            // The banner is opened before its content is switched; a symbol outside the three
            // cases below leaves the elements and texts as they were.
            OpenBanner();
			
            switch (symbol)
            {
                case GameEnums.SymbolItems.AllIn:
                    _magicWandElem.gameObject.SetActive(false);
                    _allInElem.gameObject.SetActive(true);
                    _hintElem.gameObject.SetActive(false);
                    _nameBusterText.text = _localicationManager.GetValue(GameEnums.LocalizationKey.AllInLabel);
					// The description text is optional, while the name text is always written.
					if (_descrBusterText != null)
					{
						_descrBusterText.text = _localicationManager.GetValue(GameEnums.LocalizationKey.AllInDescription);
					}
                    break;

                case GameEnums.SymbolItems.MagicWand:
                    _magicWandElem.gameObject.SetActive(true);
                    _allInElem.gameObject.SetActive(false);
                    _hintElem.gameObject.SetActive(false);
                    _nameBusterText.text = _localicationManager.GetValue(GameEnums.LocalizationKey.MagicWandLabel);
					if (_descrBusterText != null)
					{
						_descrBusterText.text = _localicationManager.GetValue(GameEnums.LocalizationKey.MagicWandDescription);
					}
                    break;

                case GameEnums.SymbolItems.Hint:
                    _magicWandElem.gameObject.SetActive(false);
                    _allInElem.gameObject.SetActive(false);
                    _hintElem.gameObject.SetActive(true);
					_nameBusterText.text = _localicationManager.GetValue(GameEnums.LocalizationKey.HintLabel);
					if (_descrBusterText != null)
					{
						_descrBusterText.text = _localicationManager.GetValue(GameEnums.LocalizationKey.HintDescription);
					}
					break;
            }
        }
    }

    private bool CheckInternet()
    {
	    if (!InternetManager.CheckInternetConnection())
		{
            _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.NoInternetErrorPopupTitle, GameEnums.LocalizationKey.BoosterNoInternetPopupDesc, GameEnums.LocalizationKey.GotItButton);
			return false;
		}

	    return true;
    }

    /// <summary>
    /// Left empty, so the base class's buy-subscription hook does nothing for this banner.
    /// </summary>
    protected override void OnBuySubscription()
    {
    }
    
    private void OnRewardAdsClick()
	{
        AudioManager.PlayOneShot(GameEnums.Sounds.Click);
        if (_adsManager.CanBoosterRewardAd())
        {
            AnalyticsManager.LogRewardedAdBooster(RuntimeGameConfig.ImageItemKey, _itemId.ToString());
            _adsManager.PlayBoosterRewardAd(InvokeRewardCallbackAndCloseBanner);
            // The banner is closed right after the ad starts, not when it ends; the reward
            // callback arrives later through InvokeRewardCallbackAndCloseBanner.
            CloseBanner();
        }
        else
        {
            // Page 1 of the rewarded snap is the error view; OnRewardSelectionChangeEndEvent
            // scrolls back to page 0 once it settles.
            _rewardedScrollSnap.ChangePage(1);
        }
	}

    /// <summary>
    /// Each callback is cleared after its first call, so a repeated completion cannot grant the
    /// booster twice. Both paths end in OnCloseClick.
    /// </summary>
    protected virtual void InvokeRewardCallbackAndCloseBanner()
    {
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

    protected virtual void InvokeCallbackAndCloseBanner()
    {
        OnCloseClick();
    }
    
    private void OnSubscriptionClick()
	{
        AudioManager.PlayOneShot(GameEnums.Sounds.Click);
        // The banner rests on page 2 while the paid banner is up, and the ad banner is hidden for
        // that time.
        _scrollSnap.ChangePage(2);
    	_adsManager.HideBanner();
        _paidBanner.OpenBanner(delegate(bool result)
        {
            if (result)
            {
                InvokePremiumCallbackAndCloseBanner();
            }
            else
            {
                // On a failed or cancelled purchase the banner returns to the page it was opened
                // on and the ad banner is shown again; on success it is not shown again here.
                _scrollSnap.ChangePage(_openedPage);
                _adsManager.ShowBanner();
            }
        }, GameEnums.BannerPlacements.Booster);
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
        if (page == 1)
        {
            _rewardedScrollSnap.ChangePage(0);
        }
    }
}
