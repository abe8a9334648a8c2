/*
 * Fills placeholders in translated text: the base sets the localized string, then {0}, {1} and so
 * on take the values of _args, so "Level {0}" with "3" shows "Level 3".
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Localization
{
    public class UILocalizationFormatText : UILocalizationText
    {
        [SerializeField] private string[] _args;

        protected override void Localize()
        {
            base.Localize();
            // With no args the text is kept as is, so literal braces in it are not parsed.
            if (_args != null && _args.Length > 0)
                Text.text = string.Format(Text.text, _args);
        }
    }
}
