/*
 * Sets a Text to the localized string for an enum key and optionally mirrors its alignment for
 * inverted locales.
 */
using UnityEngine;

public class UILocalizationText : UILocalizationTextAbstract
{
    [SerializeField]
    protected GameEnums.LocalizationKey _key;

    [SerializeField]
    protected bool _alignment = true;

    protected override void Localize()
    {
        // A missing translation shows the key's name rather than empty text.
        Text.text = _localizationManager.GetValue(_key);
        if (_alignment)
        {
            Text.alignment = _localizationManager.GetTextAnchor(Text.alignment);
        }
    }
}
