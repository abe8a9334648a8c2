using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d
{
    /// <summary>
    /// One star of the rate dialog: a tap reports the star to the dialog, which lights it and the
    /// stars before it. Initialize turns the star dark and replaces the tap handler.
    /// </summary>
    public class UIRateUsStar : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private GameObject _activeImage;

        public void Initialize(Action<UIRateUsStar> clickCallback)
        {
            Deactivate();
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => clickCallback(this));
        }

        public void Activate()
        {
            _activeImage.SetActive(true);
        }

        public void Deactivate()
        {
            _activeImage.SetActive(false);
        }
    }
}
