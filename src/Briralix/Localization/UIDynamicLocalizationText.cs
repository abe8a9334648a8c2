/*
 * Sets a UI Text's string from a localization key, asking a UIDynamicLocalizationManager found on
 * this object or a parent first and falling back to the inherited _localizationManager. It then
 * passes the text through ProcessText with _type. When _alignment is set, it remaps the text
 * anchor through the localization manager, always starting from the alignment seen on the first
 * call. The empty global-namespace subclass exposes the same component outside the namespace.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDynamicLocalizationText : Briralix.Localization.UIDynamicLocalizationText
{
}

namespace Briralix.Localization
{
    public class UIDynamicLocalizationText : UILocalizationTextAbstract
    {
        [SerializeField]
        protected bool _alignment = true;

        [SerializeField]
        protected string _key = null;

        private UIDynamicLocalizationManager _dynamicLocalizationManager;

        /// <summary>
        /// Nullable so the starting alignment is captured once; later calls remap from it instead
        /// of from an already remapped value.
        /// </summary>
        private TextAnchor? _baseAlignment;

        private UIDynamicLocalizationManager dynamicLocalizationManager
        {
            get
            {
                // Only a found manager is cached; when none exists, every access repeats the
                // parent search.
                if (_dynamicLocalizationManager == null)
                    _dynamicLocalizationManager = GetComponentInParent<UIDynamicLocalizationManager>();
                return _dynamicLocalizationManager;
            }
        }

        protected virtual void Awake()
        {
            // The flag stays false so the component remains alive and Localize can run again.
            _destroyAfterTranslate = false;
        }

        protected override void Localize()
        {
            if (dynamicLocalizationManager != null)
                Text.text = dynamicLocalizationManager.GetValue(_key);
            else Text.text = _localizationManager.GetValue(_key);

            Text.text = ProcessText(Text.text, _type);

            if (_alignment)
            {
                if (_baseAlignment == null)
                    _baseAlignment = Text.alignment;
                Text.alignment = _localizationManager.GetTextAnchor(_baseAlignment.Value);
            }
        }
    }
}
