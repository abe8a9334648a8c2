/*
 * Mirrors a RectTransform horizontally for locales whose layout is inverted, covering anchors,
 * anchored position, scale and pivot, each behind its own toggle. Each value passes through the
 * matching LocalizationManager helper, which returns it unchanged for other locales.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UILocalizationPivot : UILocalizationAbstract
{
    [SerializeField]
    private RectTransform _rect;

    [SerializeField]
    private bool _rectAnchor = true;

    [SerializeField]
    private bool _position = true;

    [SerializeField]
    private bool _scale = true;

    [SerializeField]
    private bool _pivot = true;

    protected override void Localize()
    {
        if (_rectAnchor)
        {
            // Both anchors must be flipped and swapped. For example, a min of 0.1 and a max of 0.3
            // become 0.7 and 0.9.
            Vector2 flippedMin = _localizationManager.GetRectAnchor(_rect.anchorMin);
            Vector2 flippedMax = _localizationManager.GetRectAnchor(_rect.anchorMax);
            _rect.anchorMin = Vector2.Min(flippedMin, flippedMax);
            _rect.anchorMax = Vector2.Max(flippedMin, flippedMax);
        }

        if (_position)
        {
            // With the anchors mirrored, negating x keeps the same offset from the opposite side,
            // e.g. 30 becomes -30.
            _rect.anchoredPosition = _localizationManager.GetRectAnchoredPosition(_rect.anchoredPosition);
        }

        if (_scale)
        {
            _rect.localScale = _localizationManager.GetRectScale(_rect.localScale);
        }

        if (_pivot)
        {
            // The pivot uses the same reflection as the anchors, e.g. x 0 becomes 1.
            _rect.pivot = _localizationManager.GetRectAnchor(_rect.pivot);
        }
    }
}
