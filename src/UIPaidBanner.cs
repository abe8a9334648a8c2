/*
 * Drives one purchase popup and its buy buttons. Awake keeps only the buttons for the current
 * platform. SetCloseCallback and SetBuyAction attach listeners, and InitializeStoreDataBanner
 * fills names and prices from config and the store. ActivateBanner picks whether the trial or the
 * weekly button shows, then makes the window visible. Clicking a description link sets _openLink,
 * which CloseIfUnpauseApplication reads and resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UIPaidBanner : MonoBehaviour
{
    /// <summary>
    /// Banner id: passed with every buy click, returned by ActivateBanner and compared by the
    /// manager with requested ids.
    /// </summary>
    public string name;
    public GameObject Parent;
    public bool IsFree;
    [SerializeField] protected Button CloseButton;
    [SerializeField] protected List<UIPaidBannerBuyButton> Buttons;
    [SerializeField] protected CanvasGroup _canvasGroup;
    [SerializeField] public bool CloseIfSubscriptionCancel;
    [SerializeField] protected bool _closeIfUnpauseApplication;
    [SerializeField] protected TextPic _descriptionText;

    protected CoroutineManager _coroutineManager;
    protected bool _openLink;

    protected virtual void Awake()
    {
        // CheckPlatform deactivates and rejects buttons for the other platform, so later loops
        // only see buttons that apply here.
        Buttons = Buttons.Where(i => i.CheckPlatform()).ToList();
    }

    /// <summary>
    /// True only when enabled and either no link was opened and the pause began at least 5 minutes
    /// ago, or it began at least 10 minutes ago. A 7-minute pause closes only without a link click.
    /// The link flag resets either way.
    /// </summary>
    public bool CloseIfUnpauseApplication(DateTime pauseDateTime)
    {
        var result = _closeIfUnpauseApplication &&
                     ((!_openLink && pauseDateTime.AddMinutes(5) <= DateTime.UtcNow) ||
                      pauseDateTime.AddMinutes(10) <= DateTime.UtcNow);
        _openLink = false;
        return result;
    }

    /// <summary>
    /// Listeners are added, not replaced, so every call adds another one.
    /// </summary>
    public virtual void SetCloseCallback(UnityAction callback)
    {
        CloseButton.onClick.AddListener(callback);
    }

    public virtual void SetBuyAction(Action<GameEnums.PaymentKeys, string> callback)
    {
        foreach (var button in Buttons)
        {
            button.SetAction(callback, name);
        }
        SetDescriptionText();
    }

    protected virtual void SetDescriptionText()
    {
        if (_descriptionText != null)
        {
            _descriptionText.onHrefClick.AddListener(link =>
            {
                _openLink = true;
                Application.OpenURL(link);
            });
        }
    }

    /// <summary>
    /// Free7Days shows when nonSubscriptions is true or no Paid1Week button exists, and Paid1Week
    /// shows only when it is false. Monthly and yearly buttons keep their state. With trial and
    /// weekly buttons and nonSubscriptions false, only the weekly one shows.
    /// </summary>
    public virtual string ActivateBanner(bool nonSubscriptions, CoroutineManager coroutineManager)
    {
        _coroutineManager = coroutineManager;
        var freeIsActive = nonSubscriptions;
        for (var i=0; i<Buttons.Count; i++)
        {
            var button = Buttons[i];
            switch (button.Key)
            {
                case GameEnums.PaymentKeys.Free7Days:
                    button.gameObject.SetActive(freeIsActive || Buttons.All(item => item.Key != GameEnums.PaymentKeys.Paid1Week));
                    break;
                case GameEnums.PaymentKeys.Paid1Week:
                    if (Buttons.Count > 0)
                    {
                        button.gameObject.SetActive(!freeIsActive);
                    }
                    break;
                case GameEnums.PaymentKeys.Paid1Month:
                case GameEnums.PaymentKeys.Paid1Year:
                    break;
            }
        }
        EnableWindow();
        return name;
    }

    public virtual void InitializeStoreDataBanner(GameConfig gameConfig, RuntimeGameConfig runtimeGameConfig,
        LocalizationManager localizationManager, IAPManager iapManager, bool active)
    {
        foreach (var button in Buttons)
        {
            button.SetStatus(active);
            string paymentId;
            // Free7Days uses the Paid1Week payment id. Without a configured id, the key's enum
            // name is used.
            gameConfig.Payments.TryGetValue(button.Key == GameEnums.PaymentKeys.Free7Days ? GameEnums.PaymentKeys.Paid1Week : button.Key, out paymentId);
            if (string.IsNullOrEmpty(paymentId))
            {
                paymentId = button.Key.ToString();
            }

            runtimeGameConfig.PaidItems.Items.TryGetValue(paymentId, out var paidItem);
            if (paidItem != null)
            {
                button.SetPrice(paidItem.Price);
                if (paidItem.Localization != null)
                {
                    button.SetName(localizationManager.GetValue(paidItem.Localization));
                }
            }
            var product = iapManager.GetProductInfo(button.Key);
            // Store title and price override the config values, but only when active is true.
            if (active && product != null)
            {
                if (!string.IsNullOrEmpty(product.localizedTitle))
                {
                    var productName = product.localizedTitle;
                    if (!string.IsNullOrEmpty(productName) && productName.Contains(" ("))
                    {
                        // Cuts the title at the first " (", so "Premium (Game)" becomes "Premium".
                        productName = productName.Remove(productName.IndexOf(" (", StringComparison.Ordinal));
                    }

                    if (!string.IsNullOrEmpty(productName))
                    {
                        button.SetName(productName);
                    }
                }
                button.SetPrice(product.localizedPriceString);
            }
        }
    }

    public virtual void EnableWindow()
    {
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
}
