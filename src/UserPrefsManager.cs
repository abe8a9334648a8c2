/*
 * Wraps PlayerPrefs with typed getters and setters keyed by GameEnums.UserPrefsKeys, storing
 * booleans as 1 or 0 and objects as JSON strings. Each enum overload converts the key to its name
 * and delegates to a string-keyed overload. Setters call PlayerPrefs.Save after writing unless
 * save is false, which lets callers batch several writes.
 */
using Newtonsoft.Json;
using UnityEngine;

public static class UserPrefsManager
{
    public static string GetString(GameEnums.UserPrefsKeys key, string defaultValue = "")
    {
        return GetString(GetKey(key), defaultValue);
    }

    static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(GameEnums.UserPrefsKeys key, string value, bool save = true)
    {
        SetString(GetKey(key), value, save);
    }

    static void SetString(string key, string value, bool save = true)
    {
        PlayerPrefs.SetString(key, value);

        if (save)
        {
            PlayerPrefs.Save();
        }
    }

    public static bool GetBoolean(GameEnums.UserPrefsKeys key, bool defaultValue = false)
    {
        return GetBoolean(GetKey(key), defaultValue);
    }

    static bool GetBoolean(string key, bool defaultValue = false)
    {
        // Any stored value other than 1 reads as false; a missing key falls back to defaultValue.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    public static void SetBoolean(GameEnums.UserPrefsKeys key, bool value, bool save = true)
    {
        SetBoolean(GetKey(key), value, save);
    }

    static void SetBoolean(string key, bool value, bool save = true)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);

        if (save)
        {
            PlayerPrefs.Save();
        }
    }

    public static int GetInt(GameEnums.UserPrefsKeys key, int defaultValue = 0)
    {
        return GetInt(GetKey(key), defaultValue);
    }

    /// <summary>
    /// Unlike the other string-keyed overloads, the int ones are public, so callers can use keys
    /// that are not enum members.
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(GameEnums.UserPrefsKeys key, int value, bool save = true)
    {
        SetInt(GetKey(key), value, save);
    }

    public static void SetInt(string key, int value, bool save = true)
    {
        PlayerPrefs.SetInt(key, value);

        if (save)
        {
            PlayerPrefs.Save();
        }
    }

    public static T GetObj<T>(GameEnums.UserPrefsKeys key, T defaultValue = null) where T : class
    {
        return GetObj(GetKey(key), defaultValue);
    }

    static T GetObj<T>(string key, T defaultValue = null) where T : class
    {
        var serializedValue = PlayerPrefs.GetString(key);

        // A missing key comes back from PlayerPrefs as an empty string, so defaultValue is
        // returned.
        if (!string.IsNullOrEmpty(serializedValue))
        {
            var settings = new JsonSerializerSettings
            {
                Error = (se, ev) =>
                {
                    // Marking every error handled makes Json.NET skip what it cannot read instead
                    // of throwing, so damaged or changed data may give a partly filled object or
                    // null.
                    ev.ErrorContext.Handled = true;
                }
            };

            var result = JsonConvert.DeserializeObject<T>(serializedValue, settings);
            return result;
        }

        return defaultValue;
    }

    public static void SetObj(GameEnums.UserPrefsKeys key, object value, bool save = true)
    {
        SetObj(GetKey(key), value, save);
    }

    static void SetObj(string key, object value, bool save = true)
    {
        // A null value is ignored rather than cleared, so the previously stored JSON stays in
        // place.
        if (value != null)
        {
            string serializedValue = JsonConvert.SerializeObject(value);
            PlayerPrefs.SetString(key, serializedValue);

            if (save)
            {
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// The stored key is the enum member name, so renaming a member orphans values saved under the
    /// old name.
    /// </summary>
    static string GetKey(GameEnums.UserPrefsKeys key)
    {
        return key.ToString();
    }
}
