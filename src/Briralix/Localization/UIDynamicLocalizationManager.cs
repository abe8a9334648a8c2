/*
 * Holds a localization table for one UI object and answers lookups from it. Create adds this
 * component with the given nested dictionary, then makes each UIDynamicLocalizationText under the
 * object localize at once. GetValue asks LocalizationManager.Instance to look the key up in this
 * table.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Localization
{
    public class UIDynamicLocalizationManager : MonoBehaviour
    {
        private LocalizationModel _localization;

        public void SetLocalization(Dictionary<string, Dictionary<string, string>> dict) =>
            _localization = new LocalizationModel {Localization = dict};
        
        public string GetValue(string key)
        {
            var value = LocalizationManager.Instance.GetValue(_localization, key);
            // A null or empty result falls back to the key itself, so a missing entry shows the
            // key rather than blank text.
            if (string.IsNullOrEmpty(value))
                value = key;
            return value;
        }

        public static void Create(GameObject gameObject, Dictionary<string, Dictionary<string, string>> localization)
        {
            gameObject.AddComponent<UIDynamicLocalizationManager>()
                .SetLocalization(localization);
            // SetLocalization has already run, so the texts find the table;
            // GetComponentsInChildren without includeInactive skips inactive children, which are
            // not localized here.
            var components = gameObject.GetComponentsInChildren<UIDynamicLocalizationText>();
            foreach (var uiDynamicLocalizationText in components)
                uiDynamicLocalizationText.ForceLocalize();
        }
    }
}
