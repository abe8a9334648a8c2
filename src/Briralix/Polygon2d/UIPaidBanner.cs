/*
 * Base window for a purchase offer. Awake drops buy buttons not meant for the platform;
 * SetCloseCallback and SetBuyAction wire clicks, InitializeStoreDataBanner fills names and prices,
 * and ActivateBanner chooses which subscription buttons show and makes the window visible.
 * Visibility goes through the CanvasGroup when one is assigned, otherwise through Parent. When
 * _hideAdsBanner is set, opening hides the ads banner and closing shows it again.
 */
using System;
using System.Linq;
using Briralix.Localization;
using Briralix.Polygon2d;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UIPaidBanner : MonoBehaviour
    {
        /// <summary>
        /// Passed to each buy callback as the banner ID and returned by ActivateBanner; this field
        /// is separate from the GameObject's name property.
        /// </summary>
        public string name;
        public GameObject Parent;
        public bool IsFree;

        [SerializeField] protected Button CloseButton;
        [SerializeField] protected System.Collections.Generic.List<UIPaidBannerBuyButton> Buttons;
        [SerializeField] protected bool _hideAdsBanner = true;
        [SerializeField] protected CanvasGroup _canvasGroup;
        [SerializeField] public bool CloseIfSubscriptionCancel = false;
        [SerializeField] protected bool _closeIfUnpauseApplication = false;
        [SerializeField] protected TextPic _descriptionText;

        protected CoroutineManager _coroutineManager;
        protected bool _openLink;

        protected virtual void Awake()
        {
            // The filtered list replaces the serialized one, so every later loop skips buttons
            // that CheckPlatform rejected.
            Buttons = Buttons.Where(i => i.CheckPlatform()).ToList();
        }

        public bool CloseIfUnpauseApplication(DateTime pauseDateTime)
        {
            // && binds tighter than ||, so the banner closes after 5 minutes away when no link was
            // opened and after 10 minutes in any case; pauseDateTime is compared with UtcNow and
            // must be UTC. Example: 6 minutes away closes it unless a description link was opened.
            var result = _closeIfUnpauseApplication && (!_openLink && pauseDateTime.AddMinutes(5) <= DateTime.UtcNow || pauseDateTime.AddMinutes(10) <= DateTime.UtcNow);
            // Reset on every check, so a link counts only for the pause that followed it.
            _openLink = false;
            return result;
        }

        public virtual void SetCloseCallback(UnityAction callback)
        {
            // Listeners accumulate; each call adds another.
            CloseButton.onClick.AddListener(callback);
        }

        public virtual void SetBuyAction(Action<GameEnums.PaymentKeys, string> callback)
        {
            foreach (var b in Buttons)
            {
                b.SetAction(callback, name);
            }

            SetDescriptionText();
        }

        protected virtual void SetDescriptionText()
        {
            if (_descriptionText != null)
            {
                _descriptionText.onHrefClick.AddListener(link =>
                {
                    // Marks the following pause as caused by a link, which raises the close
                    // threshold to 10 minutes.
                    _openLink = true;
                    InternetManager.OpenURL(link);
                });
            }
        }

        public virtual string ActivateBanner(bool nonSubscriptions, CoroutineManager coroutineManager)
        {
            _coroutineManager = coroutineManager;

            var allPaid = nonSubscriptions;
            for (int i = 0; i < Buttons.Count; i++)
            {
                var button = Buttons[i];
                // Monthly and yearly buttons keep their current state.
                if (button.Key == GameEnums.PaymentKeys.Paid1Month || button.Key == GameEnums.PaymentKeys.Paid1Year)
                    continue;

                if (button.Key == GameEnums.PaymentKeys.Free7Days)
                {
                    // The free trial shows when nonSubscriptions is true or when the banner has no
                    // weekly button; the weekly button shows only when nonSubscriptions is false,
                    // and other keys are left as they are.
                    button.gameObject.SetActive(allPaid || Buttons.All(item => item.Key != GameEnums.PaymentKeys.Paid1Week));
                    continue;
                }


                if (button.Key == GameEnums.PaymentKeys.Paid1Week)
                {
                    if (Buttons.Count > 0)
                    {
                        button.gameObject.SetActive(!allPaid);
                    }
                }
            }

            EnableWindow();

            return name;
        }

        public virtual void InitializeStoreDataBanner(GameConfig gameConfig, RuntimeGameConfig runtimeGameConfig,
            LocalizationManager localizationManager, IAPManager iapManager, bool active)
        {
            foreach (var b in Buttons)
            {
                b.SetStatus(active);

                string paidText;
                var key = b.Key;
                // The free trial reads its config text under the weekly key, while the store
                // lookup below still uses its own key.
                if (b.Key == GameEnums.PaymentKeys.Free7Days)
                {
                    key = GameEnums.PaymentKeys.Paid1Week;
                }

                gameConfig.Payments.TryGetValue(key, out paidText);
                // A missing config entry leaves paidText null, so the key's own name is used to
                // look up the paid item.
                if (string.IsNullOrEmpty(paidText))
                    paidText = b.Key.ToString();

                runtimeGameConfig.PaidItems.Items.TryGetValue(paidText, out var paidItem);

                if (paidItem != null)
                {
                    b.SetPrice(paidItem.Price);
                    if (paidItem.Localization != null)
                    {
                        b.SetName(localizationManager.GetValue(paidItem.Localization));
                    }
                }

                var productInfo = iapManager.GetProductInfo(b.Key);
                // Store data, when present and active, overrides the config name and price; a
                // title such as "Weekly (Game)" is cut at " (" to "Weekly".
                if (active && productInfo != null)
                {
                    if (!string.IsNullOrEmpty(productInfo.localizedTitle))
                    {
                        var title = productInfo.localizedTitle;

                        if (!string.IsNullOrEmpty(title) && title.Contains(" ("))
                        {
                            title = title.Remove(title.IndexOf(" (", StringComparison.Ordinal));
                        }

                        if (!string.IsNullOrEmpty(title))
                        {
                            b.SetName(title);
                        }
                    }

                    b.SetPrice(productInfo.localizedPriceString);
                }
            }
        }

        public virtual void EnableWindow()
        {
            // Without a CanvasGroup, Parent is toggled instead; the this != null check uses
            // Unity's overloaded equality, so a destroyed banner leaves Parent alone.
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 1f;
                _canvasGroup.blocksRaycasts = true;
            }
            else if (this != null && Parent != null)
            {
                Parent.SetActive(true);
            }
        }

        public virtual void DisableWindow()
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 0f;
                _canvasGroup.blocksRaycasts = false;
            }
            else if (this != null && Parent != null)
            {
                Parent.SetActive(false);
            }
        }

        public virtual void OpenWindow()
        {
            if (_hideAdsBanner)
                AdsManager.Instance.HideBanner();
        }

        public virtual void CloseWindow()
        {
            if (_hideAdsBanner)
                AdsManager.Instance.ShowBanner();
        }
    }
}
