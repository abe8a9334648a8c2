/*
 * Top banner offering a subscription or free trial, shown as one page of a vertical paginator.
 * Awake hides it when remote config says so, filters the buy buttons and, if it is still active,
 * wires open and close handlers to page changes and buy actions to each button. When the store
 * initializes, the button choice is made again, and its label and price come from config and then,
 * if available, from store product data. Opening registers a back action and hides the ad banner;
 * closing or any subscription status update removes that back action if it was open.
 */
using System;
using System.Collections;
using System.Linq;
using Briralix.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.Purchasing;

namespace Briralix.Polygon2d
{
    public class UITopFreeTrialBanner : UIBannerManager
    {
        protected override void Awake()
        {
            // Deactivating here does not end Awake: the buy buttons are still filtered and the
            // base Awake still runs before the early return.
            if (_gameConfig.GetRemoteConfigBooleanValue(GameEnums.RemoteConfigs.hide_top_free_banner))
            {
                gameObject.SetActive(false);
            }

            CheckBuyButton();
            base.Awake();

            if (!gameObject.activeSelf)
                return;

            // Handlers are attached only for a banner that is still active.
            OnOpen += OnOpenBanner;
            OnClose += OnCloseBanner;
            foreach (var buyButton in _buyButtons)
            {
                buyButton.SetAction(() =>
                {
                    // Each lambda captures its own loop variable, so each button buys its own key.
                    BuySubscription(buyButton.Key);
                });
            }
            _paginator.onPageChange += delegate (int page, int previousPage)
            {
                // Entering the opened page counts as opening only while the banner is active in
                // the hierarchy; leaving it counts as closing either way.
                if (page == _openedPage && gameObject.activeInHierarchy)
                    OnOpen();
                else if (previousPage == _openedPage)
                    OnClose();
            };
            _activated = true;
        }

        protected virtual void CheckBuyButton()
        {
            // Drops buttons whose CheckPlatform returns false, then shows only the Free7Days
            // button when NonSubscriptions is true, or every other button otherwise.
            _buyButtons = _buyButtons.Where(i => i.CheckPlatform()).ToArray();

            if (iapManager.NonSubscriptions())
            {
                foreach (var buyButton in _buyButtons)
                {
                    buyButton.gameObject.SetActive(buyButton.Key == GameEnums.PaymentKeys.Free7Days);
                }
            }
            else
            {
                foreach (var buyButton in _buyButtons)
                {
                    buyButton.gameObject.SetActive(buyButton.Key != GameEnums.PaymentKeys.Free7Days);
                }
            }
            // The first visible button becomes the one that gets priced and labeled; First throws
            // if none is visible.
            _buyButton = _buyButtons.First(i => i.gameObject.activeSelf);
        }

        protected virtual IEnumerator Start()
        {
            // Waits two frames before reading layout sizes.
            yield return null;
            yield return null;

            // x is (viewport width - 800) / 2, e.g. 140 for a 1080-wide viewport; y is three
            // quarters of the banner height plus the safe-area y.
            _ballonsTweener.SetFinishValue(new Vector2((_paginator.viewport.rect.width - 800) / 2, GetComponent<RectTransform>().sizeDelta.y * 0.75f + ScreenManager.GetSafeArea().y));

            foreach (var tween in _tweeners)
            {
                tween.Initialize();
            }

            // Auto-opens the banner once when NonSubscriptions is true, unless remote config
            // disables it; the stored flag stops it from repeating.
            if (iapManager.NonSubscriptions() && !UserPrefsManager.GetBoolean(GameEnums.UserPrefsKeys.IsShowedTopFreePage) && 
                !_gameConfig.GetRemoteConfigBooleanValue(GameEnums.RemoteConfigs.disable_auto_show_top_free_banner))
            {
                _paginator.ChangePage(_openedPage);
                UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.IsShowedTopFreePage, true);
            }
        }

        public virtual void InitializeStoreDataBanner(bool active)
        {
            _buyButton.SetStatus(active);

            string payment;

            var key = _buyButton.Key;
            // Free7Days reads the Paid1Week payment entry; if the lookup yields nothing, the
            // button's own key name, e.g. Free7Days, becomes the paid item id.
            if (_buyButton.Key == GameEnums.PaymentKeys.Free7Days)
                key = GameEnums.PaymentKeys.Paid1Week;

            _gameConfig.Payments.TryGetValue(key, out payment);

            if (string.IsNullOrEmpty(payment))
                payment = _buyButton.Key.ToString();

            PaidItemModel paidItem;
            _runtimeGameConfig.PaidItems.Items.TryGetValue(payment, out paidItem);

            // Config price and localized name serve as the fallback; store data below replaces
            // them when active is true and the product is known.
            if (paidItem != null)
            {
                _buyButton.SetPrice(paidItem.Price);
                if (paidItem.Localization != null)
                {
                    _buyButton.SetName(_localizationManager.GetValue(paidItem.Localization));
                }
            }

            var product = iapManager.GetProductInfo(_buyButton.Key);

            if (active && product != null)
            {
                if (!string.IsNullOrEmpty(product.localizedTitle))
                {
                    var title = product.localizedTitle;
                    // Cuts the title at the first " (", so "Weekly (My App)" becomes "Weekly".
                    if (!string.IsNullOrEmpty(title) && title.Contains(" ("))
                    {
                        title = title.Remove(title.IndexOf(" (", StringComparison.Ordinal));
                    }
                    if (!string.IsNullOrEmpty(title))
                    {
                        _buyButton.SetName(title);
                    }
                }
                _buyButton.SetPrice(product.localizedPriceString);
            }
        }

        protected override void SetSubscription(bool status)
        {
            base.SetSubscription(status);

            // An active subscription hides _rectInGroup and, once Awake has finished wiring,
            // reinitializes the paginator.
            if (status)
            {
                _rectInGroup.gameObject.SetActive(false);
            }

            if (status && _activated)
            {
                _paginator.ReInit();
            }

            // On any status update, the back action is removed if the banner was open.
            if(_opened)
            {
                _backButtonManager.RemoveAction(_backObject);
                _opened = false;
            }
        }

        private void OnOpenBanner()
        {
            // While the banner is open, a back press is routed to _paginator.BackPoint.
            _backButtonManager.AddAction(()=> {
                _paginator.BackPoint();
            }, _backObject, 1);

            _adsManager.HideBanner();
            _opened = true;
        }

        private void OnCloseBanner()
        {
            if (_opened)
            {
                _backButtonManager.RemoveAction(_backObject);
                _opened = false;
            }
        }

        public override void OpenBanner()
        {
            _paginator.ChangePage(_openedPage);
        }

        public override void CloseBanner()
        {
            _paginator.ChangePage(_closedPage);
        }

        protected override void OnIAPInitialize(bool status)
        {
            base.OnIAPInitialize(status);

            // The previously chosen button's status is set back to true before CheckBuyButton
            // chooses again, then the chosen one is filled using the init result.
            if (_buyButton != null)
            {
                _buyButton.SetStatus(true);
            }

            CheckBuyButton();
            InitializeStoreDataBanner(status);
        }

        protected override void OnBuySubscription()
        {
            // Shows the after-premium items, hides the before-premium ones, and then closes the
            // banner through OnCloseClick if it is open.
            foreach (var item in _afterPremiumItems)
            {
                item.gameObject.SetActive(true);
            }
            foreach (var item in _beforePremiumItems)
            {
                item.gameObject.SetActive(false);
            }

            if (_opened)
            {
                OnCloseClick();
            }
        }

        [SerializeField] protected VerticalScrollRectPaginator _paginator;
        /// <summary>
        /// Paginator page indices used by OpenBanner and CloseBanner; the defaults are 0 and 1.
        /// </summary>
        [SerializeField] protected int _openedPage;
        [SerializeField] protected int _closedPage = 1;

        [SerializeField] protected UIPaidBannerBuyButton[] _buyButtons;

        [SerializeField] protected UITweenLinker[] _tweeners;
        [SerializeField] protected RectTransform _rectInGroup;
        [SerializeField] protected UIRectTransformTweenPosition _ballonsTweener;
        [SerializeField] protected RectTransform[] _beforePremiumItems;
        [SerializeField] protected RectTransform[] _afterPremiumItems;

        [Inject] protected readonly GameConfig _gameConfig = null;
        [Inject] protected readonly AdsManager _adsManager = null;
        [Inject] protected readonly RuntimeGameConfig _runtimeGameConfig = null;
        [Inject] protected readonly LocalizationManager _localizationManager = null;

        /// <summary>
        /// Set at the end of Awake, so SetSubscription reinitializes the paginator only after the
        /// wiring is done.
        /// </summary>
        private bool _activated;
        private bool _opened;
        private UIPaidBannerBuyButton _buyButton;
    }
}
