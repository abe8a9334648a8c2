/*
 * One buy button of a purchase banner: it holds the payment key, routes clicks to the banner's
 * callback with that key and the banner ID, writes name and price text unless its flags say
 * otherwise, and shows a loader while store data is inactive.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    public class UIPaidBannerBuyButton : MonoBehaviour
    {
        public GameEnums.PaymentKeys Key;

        [SerializeField] private Button Button;
        [SerializeField] private Text NameText;
        [SerializeField] private Text PriceText;
        [SerializeField] private UILoading _loader;
        [SerializeField] private Text _descriptionText;
        [SerializeField] private Platforms _platform;

        /// <summary>
        /// Clearing these flags keeps the prefab's own text or button state, since SetName,
        /// SetPrice and SetStatus then skip those parts.
        /// </summary>
        [SerializeField] private bool _setName = true;
        [SerializeField] private bool _setPrice = true;
        [SerializeField] private bool _setButtonStatus = true;

        public enum Platforms : Byte
        {
            UNIVERSAL = 0,
            ANDROID = 1,
            IOS = 2,
        }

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
                // Key is read when the click happens, not when the listener is added.
                Button.onClick.AddListener(() => callback.Invoke(Key, bannerId));
            }
        }

        public void SetAction(Action callback)
        {
            if (Button != null)
            {
                Button.onClick.AddListener(() => AdvancedMethods.SafeInvoke(callback));
            }
        }

        /// <summary>
        /// false plays the loader, hides the three texts and, when allowed, makes the button
        /// non-interactive; true reverses that.
        /// </summary>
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

        public virtual bool CheckPlatform()
        {
            // Only IOS buttons are rejected and deactivated here; UNIVERSAL and ANDROID both
            // return true, with no check of the running platform.
            switch (_platform)
            {
                case Platforms.ANDROID:
                    break;
                case Platforms.IOS:
                    gameObject.SetActive(false);
                    return false;
            }

            return true;
        }
    }
}
