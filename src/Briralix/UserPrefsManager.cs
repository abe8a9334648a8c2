/*
 * Wraps Unity PlayerPrefs with typed getters and setters keyed by the name of a
 * GameEnums.UserPrefsKeys member, plus public int accessors that take raw string keys. Booleans
 * are stored as ints and objects as Json.NET text. Each setter that writes calls PlayerPrefs.Save
 * unless save is false, which lets callers batch several writes and save once.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Briralix
{
    public static class UserPrefsManager
    {
        #region String

        public static string GetString(GameEnums.UserPrefsKeys key, string defaultValue = "")
        {
            return GetString(GetKey(key), defaultValue);
        }

        private static string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetString(GameEnums.UserPrefsKeys key, string value, bool save = true)
        {
            SetString(GetKey(key), value, save);
        }

        /// <summary>
        /// With save false, the value is set but not written until some later PlayerPrefs.Save.
        /// </summary>
        private static void SetString(string key, string str, bool save = true)
        {
            PlayerPrefs.SetString(key, str);
            if (save)
            {
                PlayerPrefs.Save();
            }
        }

        #endregion

        #region Boolean

        public static bool GetBoolean(GameEnums.UserPrefsKeys key, bool defaultValue = false)
        {
            return GetBoolean(GetKey(key), defaultValue);
        }

        private static bool GetBoolean(string key, bool defaultValue = false)
        {
            // Stored as 1 or 0; any other stored int, such as 2, reads as false.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
        }

        public static void SetBoolean(GameEnums.UserPrefsKeys key, bool value, bool save = true)
        {
            SetBoolean(GetKey(key), value, save);
        }

        private static void SetBoolean(string key, bool value, bool save = true)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
            if (save)
            {
                PlayerPrefs.Save();
            }
        }

        #endregion

        #region Int

        public static int GetInt(GameEnums.UserPrefsKeys key, int defaultValue = 0)
        {
            return GetInt(GetKey(key), defaultValue);
        }

        /// <summary>
        /// Public string-key overload, so ints can use keys outside the enum. A string equal to an
        /// enum member's name reaches the same entry.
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
        #endregion

        #region Object

        public static T GetObj<T>(GameEnums.UserPrefsKeys key, T defaultValue = null) where T : class
        {
            return GetObj(GetKey(key), defaultValue);
        }

        private static T GetObj<T>(string key, T defaultValue = null) where T : class 
        {
            // A missing key reads as empty, so defaultValue is returned only when nothing
            // non-empty is stored. Stored JSON that fails to parse does not fall back to it.
            string str = PlayerPrefs.GetString(key);
            if (!string.IsNullOrEmpty(str))
            {
                // Marking each error handled makes Json.NET skip the failing part instead of
                // throwing, so bad data gives a partial object or null rather than an exception.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    Error = delegate (object se, Newtonsoft.Json.Serialization.ErrorEventArgs ev)
                    {
                        ev.ErrorContext.Handled = true;
                    }
                };

                return JsonConvert.DeserializeObject<T>(str, settings);
            }
            return defaultValue;
        }

        public static void SetObj(GameEnums.UserPrefsKeys key, object value, bool save = true)
        {
            SetObj(GetKey(key), value, save);
        }

        private static void SetObj(string key, object obj, bool save = true)
        {
            // A null value is ignored, so passing null leaves any earlier entry in place instead
            // of removing it.
            if (obj != null)
            {
                string json = JsonConvert.SerializeObject(obj);
                PlayerPrefs.SetString(key, json);
                if (save)
                {
                    PlayerPrefs.Save();
                }
            }
        }
        #endregion

        /// <summary>
        /// The key is the enum member's name, so renaming a member leaves its stored value under
        /// the old name.
        /// </summary>
        private static string GetKey(GameEnums.UserPrefsKeys key)
        {
            return key.ToString();
        }
    }
}
