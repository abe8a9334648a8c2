/*
 * Resolves localized strings through ILocalizationWrapper and mirrors UI layout for locales whose
 * localization item sets InverseAnchor. Each layout helper reads that flag from the current
 * locale's item on every call and otherwise returns its input unchanged. String lookups fall back
 * in layers: the current locale, then the default locale within the current model, then the same
 * two in the default model, and finally the key itself. So a non-empty key always yields non-empty
 * text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Briralix.Localization
{
    public class LocalizationManager
    {
        private static LocalizationManager _instance;
        public static LocalizationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LocalizationManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Swaps left and right for the six side anchors, e.g. UpperRight becomes UpperLeft. The
        /// three center anchors match no case and are returned as given.
        /// </summary>
        public TextAnchor GetTextAnchor(TextAnchor anchor)
        {
            if (ILocalizationWrapper.GetLocalizationItem(ILocalizationWrapper.GetLocalizationKey()).InverseAnchor)
            {
                switch (anchor)
                {
                    case TextAnchor.UpperRight:
                        return TextAnchor.UpperLeft;
                    case TextAnchor.MiddleRight:
                        return TextAnchor.MiddleLeft;
                    case TextAnchor.LowerRight:
                        return TextAnchor.LowerLeft;
                    case TextAnchor.UpperLeft:
                        return TextAnchor.UpperRight;
                    case TextAnchor.MiddleLeft:
                        return TextAnchor.MiddleRight;
                    case TextAnchor.LowerLeft:
                        return TextAnchor.LowerRight;
                }
            }
            return anchor;
        }

        public Vector2 GetRectAnchor(Vector2 anchor)
        {
            if (ILocalizationWrapper.GetLocalizationItem(ILocalizationWrapper.GetLocalizationKey()).InverseAnchor)
            {
                // Mirrors x around the center, e.g. 0.2 becomes 0.8 while 0.5 stays 0.5; y is
                // untouched.
                anchor = new Vector2(1 - anchor.x, anchor.y);
            }
            return anchor;
        }

        public Vector2 GetRectAnchoredPosition(Vector2 position)
        {
            if (ILocalizationWrapper.GetLocalizationItem(ILocalizationWrapper.GetLocalizationKey()).InverseAnchor)
            {
                // Negating x moves the offset to the other side of its anchor, e.g. (30, 10)
                // becomes (-30, 10).
                position = new Vector2(-position.x, position.y);
            }
            return position;
        }

        public Vector2 GetRectScale(Vector2 scale)
        {
            if (ILocalizationWrapper.GetLocalizationItem(ILocalizationWrapper.GetLocalizationKey()).InverseAnchor)
            {
                // A negative x scale flips the element horizontally, e.g. (1, 1) becomes (-1, 1).
                scale = new Vector2(-scale.x, scale.y);
            }
            return scale;
        }

        /// <summary>
        /// The enum member's name is used directly as the lookup key.
        /// </summary>
        public string GetKey(LocalizationKey key)
        {
            return key.ToString();
        }

        public string GetValue(LocalizationKey key)
        {
            string value = GetKey(key);
            return GetValue(value);
        }

        public string GetValue(string key)
        {
            string result = GetValue(ILocalizationWrapper.GetLocalization(), key);
            if (string.IsNullOrEmpty(result))
            {
                result = GetValue(ILocalizationWrapper.GetDefaultLocalization(), key);
            }
            // When neither model has text, the key itself is returned, so a missing entry shows
            // its key instead of blank text.
            if (string.IsNullOrEmpty(result))
            {
                result = key;
            }
            return result;
        }

        /// <summary>
        /// Returns empty rather than null when the model is null or neither locale has the key. A
        /// key that is present with a null or empty value also triggers the default-locale retry.
        /// </summary>
        public string GetValue(LocalizationModel localizationModel, string key)
        {
            var result = string.Empty;

            if (localizationModel != null)
            {
                string localization = ILocalizationWrapper.GetLocalizationKey();
                var localeDict = localizationModel.GetLocalization(localization);
                if (localeDict != null && localeDict.ContainsKey(key))
                {
                    result = GetValue(localeDict, key);
                }

                if (string.IsNullOrEmpty(result))
                {
                    localeDict = localizationModel.GetLocalization(ILocalizationWrapper.GetDefaultLocalizationKey());
                    if (localeDict != null && localeDict.ContainsKey(key))
                    {
                        result = GetValue(localeDict, key);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the key is absent; both callers check ContainsKey first.
        /// </summary>
        private string GetValue(Dictionary<string, string> dict, string key)
        {
            if (dict.TryGetValue(key, out var result))
            {
                result = ProcessResult(result);
            }

            return result;
        }

        /// <summary>
        /// Looks up a dictionary keyed by locale rather than by text key, trying the current locale
        /// and then the default one. Unlike the other lookups, it returns null or empty, not a key,
        /// when both are missing.
        /// </summary>
        public string GetValue (Dictionary <string, string> dict)
        {
            if (dict == null)
            {
                return string.Empty;
            }
            

            string localization = ILocalizationWrapper.GetLocalizationKey ();
            dict.TryGetValue (localization, out string result);
            if (string.IsNullOrEmpty (result))
            {
                localization = ILocalizationWrapper.GetDefaultLocalizationKey ();
                dict.TryGetValue (localization, out result);
            }
            return result;
        }

        /// <summary>
        /// Only when replaceRemoteConfig is true does the text pass through
        /// ILocalizationWrapper.ReplaceRemoteConfigValues. The call in GetValue uses the default of
        /// false.
        /// </summary>
        private string ProcessResult(string value, bool replaceRemoteConfig = false)
        {
            if (replaceRemoteConfig)
            {
                value = ILocalizationWrapper.ReplaceRemoteConfigValues(value);
            }
            return value;
        }
    }
}
