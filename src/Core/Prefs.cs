/*
 * Static pass-through over Unity's PlayerPrefs that adds bool storage on top of the int, float and
 * string values PlayerPrefs supports. Each getter returns its default when the key is absent.
 * Nothing here calls PlayerPrefs.Save, so when values are written to disk is left to PlayerPrefs.
 */
using UnityEngine; using System;

namespace Core
{
    public static class Prefs
    {
        /// <summary>
        /// A bool is stored as int 1 or 0 under the same key, so GetInt on that key reads it too.
        /// </summary>
        public static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public static void SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// Any nonzero int reads back as true, so a key set with SetInt(key, 5) gives true.
        /// </summary>
        public static bool GetBool(string key, bool defaultValue = false)
        {
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static float GetFloat(string key, float defaultValue = default)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public static void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        [System.Diagnostics.Conditional("PREFS_SET_LOG_ENABLED")]
        static void PrefsLog(string message)
        {
            Debug.LogFormat("<color=orange><b>Prefs : {0}</b></color>", message);
        }
    }
}
