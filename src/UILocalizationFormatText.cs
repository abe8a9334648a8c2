/*
 * Localized text that is then filled with fixed format arguments from the inspector.
 */
using UnityEngine;

public class UILocalizationFormatText : UILocalizationText
{
    [SerializeField]
    private string[] _args;

    protected override void Localize()
    {
        base.Localize();
        if (_args != null && _args.Length > 0)
        {
            var translate = Text.text;
            // The localized string carries {0}-style placeholders; an index beyond _args makes
            // string.Format throw a FormatException.
            translate = string.Format(translate, _args);
            Text.text = translate;
        }
    }
}
