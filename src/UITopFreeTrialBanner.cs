/*
 * Top banner offering a free trial or a weekly subscription, shown as one page of a vertical
 * paginator. Awake keeps only the buy buttons for the current platform and can hide the banner by
 * remote config. It also ties paginator page changes to OnOpen and OnClose, which register a
 * back-key action and hide the ad banner while the banner is open. Start sizes the balloon
 * animation and opens the banner once for users without a subscription. Config, runtime items and
 * the IAP product fill the button's name and price. A purchase swaps the premium items and closes
 * the banner.
 */
using System;
using System.Collections;
using System.Linq;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.UI.Tweens;
using UnityEngine.Purchasing;

public class UITopFreeTrialBanner : UIBannerManager
{
    [SerializeField]
    protected VerticalScrollRectPaginator _paginator;

    [SerializeField]
    protected int _openedPage;

    [SerializeField]
    protected int _closedPage = 1;

    [SerializeField]
    protected UIPaidBannerBuyButton[] _buyButtons;

    [SerializeField]
    protected UITweenLinker[] _tweeners;

    [SerializeField]
    protected RectTransform _rectInGroup;

    [SerializeField]
    protected UIRectTransformTweenPositition _ballonsTweener;

    [SerializeField]
    protected RectTransform[] _beforePremiumItems;

    [SerializeField]
    protected RectTransform[] _afterPremiumItems;

    [Inject]
    protected readonly GameConfig _gameConfig;

    [Inject]
    protected readonly AdsManager _adsManager;

    [Inject]
    protected readonly RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    protected readonly LocalizationManager _localizationManager;

    private bool _activated;

    private bool _opened;

    private UIPaidBannerBuyButton _buyButton;

    protected override void Awake()
    {
        // Keeps only buttons for the current platform and uses the first as the active buy button.
        _buyButtons = _buyButtons.Where(i => i.CheckPlatform()).ToArray();
        _buyButton = _buyButtons.First(i => i.CheckPlatform());

        //If disable them
        if (_gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.hide_top_free_banner) == "1")
        {
            gameObject.SetActive(false);
        }
        base.Awake();

        if (!gameObject.activeSelf)
        {
            return;
        }

        if (_buyButton != null)
        {
            // When NonSubscriptions() is true the button buys the free-trial product; otherwise it
            // buys the paid week.
            _buyButton.SetAction(() => BuySubscription(iapManager.NonSubscriptions() ? GameEnums.PaymentKeys.Free7Days : GameEnums.PaymentKeys.Paid1Week));
        }

        OnOpen += OnOpenBanner;
        OnClose += OnCloseBanner;

        // OnOpen fires only while the banner is visible in the hierarchy. OnClose fires whenever the
        // paginator leaves the opened page, so OnCloseBanner relies on _opened to ignore repeats.
        _paginator.onPageChange += (page, previousPage) =>
        {
            if (page == _openedPage && gameObject.activeInHierarchy)
            {
                OnOpen();
            }
            else if (previousPage == _openedPage)
            {
                OnClose();
            }
        };
        // Marks Awake as finished so SetSubscription may reinitialize the paginator.
        _activated = true;
    }

    protected virtual IEnumerator Start()
    {
        yield return null;
        yield return null;

        // Balloon target: x is half of the viewport width beyond 800, e.g. 1080 gives 140; y is
        // three quarters of the banner height plus the safe-area y, e.g. 400 and 0 give 300.
        _ballonsTweener.SetFinishValue(new Vector2((_paginator.viewport.rect.width - 800f) / 2f, GetComponent<RectTransform>().sizeDelta.y * 0.75f + ScreenManager.GetSafeArea().y));

        foreach (var tween in _tweeners)
        {
            tween.Initialize();
        }

        // Auto-opens only once, because the flag is set right after opening and later runs skip
        // this.
        if (iapManager.NonSubscriptions() && !UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.NeedOpenTopFreeTrial) &&
            _gameConfig.GetRemoteConfigValue(GameEnums.RemoteConfigs.disable_auto_show_top_free_banner) != "1")
        {
            _paginator.ChangePage(_openedPage);
            UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.NeedOpenTopFreeTrial, true);
        }
    }

    public virtual void InitializeStoreDataBanner(bool active)
    {
        _buyButton.SetStatus(active);

        string paidItemKey;
        var currentPayment = _buyButton.Key;
        // Free7Days shares the config entry of Paid1Week, so a trial button shows the weekly
        // price.
        switch (currentPayment)
        {
            //Check for changed key from payments config
            case GameEnums.PaymentKeys.Free7Days:
                currentPayment = GameEnums.PaymentKeys.Paid1Week;
                break;
        }
        _gameConfig.Payments.TryGetValue(currentPayment, out paidItemKey);
        if (string.IsNullOrEmpty(paidItemKey))
        {
            // Without a config mapping, the enum name is used as the paid-item key.
            paidItemKey = _buyButton.Key.ToString();
        }

        PaidItemModel _paidItem;
        _runtimeGameConfig.PaidItems.Items.TryGetValue(paidItemKey, out _paidItem);
        if (_paidItem != null)
        {
            _buyButton.SetPrice(_paidItem.Price);
            if (_paidItem.Localization != null)
            {
                _buyButton.SetName(_localizationManager.GetValue(_paidItem.Localization));
            }
        }

        //Get by IAP Key
        var productInfo = iapManager.GetProductInfo(_buyButton.Key);
        // When the store is active and knows the product, its title and localized price override
        // the config values.
        if (active && productInfo != null)
        {
            if (!string.IsNullOrEmpty(productInfo.localizedTitle))
            {
                var title = productInfo.localizedTitle;
                if (!string.IsNullOrEmpty(title) && title.Contains(" ("))
                {
                    // Cuts the title at the first " (", e.g. "Weekly (Demo)" becomes "Weekly".
                    title = title.Remove(title.IndexOf(" (", StringComparison.Ordinal));
                }

                if (!string.IsNullOrEmpty(title))
                {
                    _buyButton.SetName(title);
                }
            }
            _buyButton.SetPrice(productInfo.localizedPriceString);
        }
    }

    protected override void SetSubscription(bool status)
    {
        base.SetSubscription(status);

        if (status)
        {
            // Subscribed users no longer see the in-group rect.
            _rectInGroup.gameObject.SetActive(false);
        }

        if (status && _activated)
        {
            // Only after Awake has finished, since the paginator is wired there.
            _paginator.ReInit();
        }

        if (_opened)
        {
            // Drops the back action registered on open, without showing the ad banner again.
            _backButtonManager.RemoveAction(_backObject);
            _opened = false;
        }
    }

    private void OnOpenBanner()
    {
        // While open, the back key calls the paginator's BackPoint.
        _backButtonManager.AddAction(() => _paginator.BackPoint(), _backObject);
        _adsManager.HideBanner();
        _opened = true;
    }

    private void OnCloseBanner()
    {
        if (_opened)
        {
            _backButtonManager.RemoveAction(_backObject);
            _adsManager.ShowBanner();
            _opened = false;
        }
    }

    public override void OpenBanner()
    {
        // Changing the page fires onPageChange, which raises OnOpen or OnClose.
        _paginator.ChangePage(_openedPage);
    }

    public override void CloseBanner()
    {
        _paginator.ChangePage(_closedPage);
    }

    protected override void OnIAPInitialize(bool status)
    {
        base.OnIAPInitialize(status);
        InitializeStoreDataBanner(status);
        _buyButton.SetStatus(status);
    }

    protected override void OnBuySubscription()
    {
        foreach (var paidItem in _afterPremiumItems)
        {
            paidItem.gameObject.SetActive(true);
        }

        foreach (var paidItem in _beforePremiumItems)
        {
            paidItem.gameObject.SetActive(false);
        }

        if (_opened)
        {
            // Closes the banner if it was open when the purchase completed.
            OnCloseClick();
        }
    }
}
