/*
 * Mirrors the Text alignment when the locale's layout is inverted, leaving the text content
 * unchanged.
 */
using UnityEngine;

public class UILocalizationFont : UILocalizationTextAbstract
{
    [SerializeField]
    protected bool _alignment = true;

    protected override void Localize()
    {
        if (_alignment)
        {
            Text.alignment = _localizationManager.GetTextAnchor(Text.alignment);
        }
    }
}
