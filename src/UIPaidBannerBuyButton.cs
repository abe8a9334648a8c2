using System;
using UnityEngine;
using UnityEngine.UI;

public class UIPaidBannerBuyButton : MonoBehaviour
{
    public GameEnums.PaymentKeys Key;
    [SerializeField] private Button Button;
    [SerializeField] private Text NameText;
    [SerializeField] private Text PriceText;
    [SerializeField] private UILoading _loader;
    [SerializeField] private Text _descriptionText;
    [SerializeField] private Platforms _platform;
    [SerializeField] private bool _setName = true;
    [SerializeField] private bool _setPrice = true;
    [SerializeField] private bool _setButtonStatus = true;

    public void SetName(string itemName)
    {
        if (_setName && NameText != null)
        {
            NameText.text = itemName;
        }
    }

    public void SetPrice(string price)
    {
        if (_setPrice && PriceText != null)
        {
            PriceText.text = price;
        }
    }

    public void SetAction(Action<GameEnums.PaymentKeys, string> callback, string bannerId)
    {
        if (Button != null)
        {
            Button.onClick.AddListener(() => callback(Key, bannerId));
        }
    }

    public void SetAction(Action callback)
    {
        if (Button != null)
        {
            Button.onClick.AddListener(() => {AdvancedMethods.SafeInvoke(callback);});
        }
    }

    public void SetStatus(bool status)
    {
        if (_loader != null)
        {
            if (status)
            {
                _loader.Stop(true);
            }
            else
            {
                _loader.Play();
            }
        }
        if (NameText != null)
        {
            NameText.enabled = status;
        }
        if (PriceText != null)
        {
            PriceText.enabled = status;
        }
        if (_descriptionText != null)
        {
            _descriptionText.enabled = status;
        }
        if (_setButtonStatus && Button != null)
        {
            Button.interactable = status;
        }
    }

    public bool CheckPlatform()
    {
        switch (_platform)
        {
            case Platforms.ANDROID:
#if !UNITY_IOS
                return true;
#else
                    gameObject.SetActive(false);
                    return false;
#endif
            case Platforms.IOS:
#if !UNITY_ANDROID
                return true;
#else
                    gameObject.SetActive(false);
                    return false;
#endif
        }
        return true;
    }

    public enum Platforms : byte
    {
        UNIVERSAL,
        ANDROID,
        IOS
    }
}
