/*
 * Localizes only a Text's alignment: when _alignment is set, the current alignment goes through
 * the manager's GetTextAnchor, and the text itself is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Localization
{
    public class UILocalizationFont : UILocalizationTextAbstract
    {
        [SerializeField] protected bool _alignment = true;
        
        protected override void Localize()
        {
            if (_alignment)
                Text.alignment = _localizationManager.GetTextAnchor(Text.alignment);
        }
    }
}
