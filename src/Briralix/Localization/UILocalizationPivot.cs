using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Localization
{
    [RequireComponent(typeof(RectTransform))]
    public class UILocalizationPivot : UILocalizationAbstract
    {
        [SerializeField] private RectTransform _rect;
        [SerializeField] private bool _rectAnchor = true;
        [SerializeField] private bool _position = true;
        [SerializeField] private bool _scale = true;
        [SerializeField] private bool _pivot = true;

        /// <summary>
        /// Swaps anchors, position, scale and pivot according to the language's layout, each one
        /// behind its own toggle.
        /// </summary>
        protected override void Localize()
        {
            if (_rectAnchor)
            {
                // Anchor min and max go through the same mapping, so a stretched rect keeps its
                // span.
                _rect.anchorMin = _localizationManager.GetRectAnchor(_rect.anchorMin);
                _rect.anchorMax = _localizationManager.GetRectAnchor(_rect.anchorMax);
            }

            if (_position)
                _rect.anchoredPosition = _localizationManager.GetRectAnchoredPosition(_rect.anchoredPosition);
            if (_scale)
                _rect.localScale = _localizationManager.GetRectScale(_rect.localScale);
            if (_pivot)
                _rect.pivot = _localizationManager.GetRectAnchor(_rect.pivot);
        }
    }
}
