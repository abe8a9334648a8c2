/*
 * A category tab button that shows a localized category name and runs the supplied callback on
 * press, reusing the base tab button's click sound and activation tweens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Briralix.Localization;

namespace Briralix.Polygon2d
{
    public class UICategoryTabButton : UIMainTabButton
    {
        public RectTransform Content
        {
            // Looks up the RectTransform on first access and caches it in _content.
            get { return _content != null ? _content : _content = this.GetComponent<RectTransform>(); }
        }

        [SerializeField] Text _nameText;

        public void Initialize(string categoryName, Action callback)
        {
            _nameText.text = LocalizationManager.Instance.GetValue(categoryName);
            SetAction(callback);
        }

        RectTransform _content;
    }
}
