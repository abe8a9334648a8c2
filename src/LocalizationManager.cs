/*
 * Resolves localized strings and mirrors UI layout for the current locale. A text lookup maps a
 * game-config enum to a string key. It then tries the runtime model and the default model, each
 * first with the current locale and then with the default locale, and finally falls back to the
 * key itself. The layout helpers find the locale's LocalizationItem. When its InverseAnchor flag
 * is set they mirror an anchor, position or scale horizontally; otherwise they return the input
 * unchanged. Every call reads the locale again from GameConfig, so a locale change takes effect on
 * the next call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Per-locale layout entry: Keys lists the locale codes it covers, and an item with an empty Keys
/// array serves as the fallback for locales that no item names.
/// </summary>
[System.Serializable]
public class LocalizationItem
{
    public string[] Keys;
    public bool InverseAnchor;
}

public class LocalizationManager
{
    private static LocalizationManager _instance;
    /// <summary>
    /// Created lazily on first access and reused afterwards.
    /// </summary>
    public static LocalizationManager Instance
    {
        get { return _instance ?? (_instance = new LocalizationManager()); }
    }

    [Inject]
    private readonly RuntimeGameConfig _runtimeGameConfig;

    [Inject]
    private readonly GameConfig _gameConfig;

    public string GetLocale()
    {
        return _gameConfig.GetLocalizationKey();
    }

    /// <summary>
    /// Swaps left and right in the nine-way text alignment for mirrored locales, e.g. UpperLeft
    /// becomes UpperRight; the three centre alignments have no case and come back unchanged.
    /// </summary>
    public TextAnchor GetTextAnchor(TextAnchor anchor)
    {
        var locale = GetLocalizationItem(GetLocale());
        if (locale.InverseAnchor)
        {
            switch (anchor)
            {
                case TextAnchor.MiddleLeft:
                    return TextAnchor.MiddleRight;
                case TextAnchor.UpperLeft:
                    return TextAnchor.UpperRight;
                case TextAnchor.LowerLeft:
                    return TextAnchor.LowerRight;
                case TextAnchor.MiddleRight:
                    return TextAnchor.MiddleLeft;
                case TextAnchor.UpperRight:
                    return TextAnchor.UpperLeft;
                case TextAnchor.LowerRight:
                    return TextAnchor.LowerLeft;
            }
        }
        return anchor;
    }

    public Vector2 GetRectAnchor(Vector2 anchor)
    {
        var locale = GetLocalizationItem(GetLocale());
        if (locale.InverseAnchor)
        {
            // Reflects the normalized x across the centre, e.g. 0.2 becomes 0.8 and 0.5 stays 0.5;
            // y is kept.
            anchor = new Vector2(1 - anchor.x, anchor.y);
        }
        return anchor;
    }

    public Vector2 GetRectAnchoredPosition(Vector2 position)
    {
        var locale = GetLocalizationItem(GetLocale());
        if (locale.InverseAnchor)
        {
            // Negates x, e.g. 40 becomes -40, which mirrors the offset once the anchor itself has
            // been flipped.
            position = new Vector2(-position.x, position.y);
        }
        return position;
    }

    public Vector2 GetRectScale(Vector2 scale)
    {
        var locale = GetLocalizationItem(GetLocale());
        if (locale.InverseAnchor)
        {
            // A negative x scale flips the element's content horizontally, e.g. 1 becomes -1.
            scale = new Vector2(-scale.x, scale.y);
        }
        return scale;
    }

    /// <summary>
    /// Maps the enum to a string key through GameConfig.Localization; when there is no entry or it
    /// is empty, the enum member's own name is used as the key.
    /// </summary>
    public string GetValue(GameEnums.LocalizationKey key)
    {
        string name;
        //Get LocalizationKey from game config
        _gameConfig.Localization.TryGetValue(key, out name);
        if (string.IsNullOrEmpty(name))
        {
            name = key.ToString();
        }
        return GetValue(name);
    }

    /// <summary>
    /// Tries the runtime model, then the default model, and finally returns the key itself, so a
    /// missing translation shows the key instead of empty text.
    /// </summary>
    public string GetValue(string key)
    {
        var result = GetValue(_runtimeGameConfig.Localization, key);

        if (string.IsNullOrEmpty(result))
        {
            result = GetValue(_runtimeGameConfig.DefaultLocalization, key);
        }

        if (string.IsNullOrEmpty(result))
        {
            result = key;
        }
        return result;
    }

    /// <summary>
    /// Within one model, reads the current locale's table and falls back to the table for
    /// GameConfig.DefaultLocalizationKey; a null model or a key absent from both gives an empty
    /// string.
    /// </summary>
    private string GetValue(LocalizationModel localizationModel, string key)
    {
        var result = string.Empty;
        if (localizationModel != null)
        {
            var currentLocale = GetLocale();
            //Get currentLocalization by locale
            var localization = localizationModel.GetLocalization(currentLocale);
            if (localization != null && localization.ContainsKey(key))
            {
                result = GetValue(localization, key);
            }

            //Get value from defaultLocalization
            if (string.IsNullOrEmpty(result))
            {
                localization = localizationModel.GetLocalization(_gameConfig.DefaultLocalizationKey);
                if (localization != null && localization.ContainsKey(key))
                {
                    result = GetValue(localization, key);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns null when the key is absent; callers treat null and empty alike.
    /// </summary>
    private static string GetValue(Dictionary<string, string> dict, string key)
    {
        string result;
        dict.TryGetValue(key, out result);
        return result;
    }

    /// <summary>
    /// Finds the first item whose Keys contain the locale, else the first item with an empty Keys
    /// array; null if neither exists.
    /// </summary>
    private LocalizationItem GetLocalizationItem(string locale)
    {
        var localeItem = _gameConfig.LocalizationLocales.FirstOrDefault(i => i.Keys.Contains(locale));
        if (localeItem == null)
        {
            localeItem = _gameConfig.LocalizationLocales.FirstOrDefault(i => i.Keys.Length == 0);
        }
        return localeItem;
    }
}
