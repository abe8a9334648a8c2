/*
 * Wraps a sharing button whose icon can be swapped for a loading spinner, with an active flag that
 * callers read.
 */
namespace Briralix.Polygon2d
{
    using UnityEngine;

    using UnityEngine.UI;
    using UnityEngine.Events;

    public class UISharingButton : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Image _image;
        [SerializeField] private UILoading _loading;

        private bool _isActive;
        public bool Active
        {
            // Counts as active only while the button object is active and the flag is set.
            get => _button.gameObject.activeSelf && _isActive;
            set
            {
                _isActive = value;
                _image.enabled = value;
                // Turning the flag on also hides the spinner. Turning it off hides the icon but
                // leaves the spinner as it is.
                if (value)
                {
                    _loading.gameObject.SetActive(false);
                }
            }
        }

        public bool interactable
        {
            get => _button.interactable;
            set => _button.interactable = value;
        }

        public void ButtonAddListener(UnityAction callback)
        {
            _button.onClick.AddListener(callback);
        }

        public void PlayLoading()
        {
            _image.enabled = false;
            _loading.gameObject.SetActive(true);
            _loading.Play();
        }

        public void StopLoading()
        {
            _loading.Stop(true);
            _loading.gameObject.SetActive(false);
            _image.enabled = true;
        }

        /// <summary>
        /// Show and Hide change only the flag, not the icon or the spinner.
        /// </summary>
        public void Show()
        {
            _isActive = true;
        }

        public void Hide()
        {
            _isActive = false;
        }
    }
}
