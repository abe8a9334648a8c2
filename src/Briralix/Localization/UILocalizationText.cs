/*
 * Sets a Text to the localized value of _key, cased by _type through ProcessText. Then, if
 * _alignment is on, the alignment is converted just as UILocalizationFont does it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Localization
{
    public class UILocalizationText : UILocalizationTextAbstract
    {
        [SerializeField] protected LocalizationKey _key;
        [SerializeField] protected bool _alignment = true;

        protected override void Localize()
        {
            Text.text = ProcessText(_localizationManager.GetValue(_key), _type);
            if (_alignment)
                Text.alignment = _localizationManager.GetTextAnchor(Text.alignment);
        }
    }
}
