/*
 * Wraps PlayerPrefs. The Get methods store the given default when the key is missing, then return
 * the stored value. The Set methods write the new value and, when the key already existed, hand
 * back the previous value through the ref argument.
 */
using UnityEngine;

public static class PlayerPrefsUtils
{
    public static int GetInt(string key, int defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.SetInt(key, defaultValue);
        }
        return PlayerPrefs.GetInt(key);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.SetFloat(key, defaultValue);
        }
        return PlayerPrefs.GetFloat(key);
    }

    public static string GetString(string key, string defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.SetString(key, defaultValue);
        }
        return PlayerPrefs.GetString(key);
    }

    /// <summary>
    /// Returns whether the key existed before; when it returns false, value is left as passed in,
    /// so the caller can tell a first write from a replacement.
    /// </summary>
    public static bool SetInt(string key, ref int value)
    {
        int oldValue = int.MinValue;
        bool hasKey = false;

        if (PlayerPrefs.HasKey(key))
        {
            oldValue = PlayerPrefs.GetInt(key);
            hasKey = true;
        }
        // The write comes before value is swapped for the old one, so the caller's new value is
        // the one stored.
        PlayerPrefs.SetInt(key, value);

        if (hasKey)
        {
            value = oldValue;
        }

        return hasKey;
    }

    public static bool SetFloat(string key, ref float value)
    {
        float oldValue = 0.0f;
        bool hasKey = false;

        if (PlayerPrefs.HasKey(key))
        {
            oldValue = PlayerPrefs.GetFloat(key);
            hasKey = true;
        }
        PlayerPrefs.SetFloat(key, value);

        if (hasKey)
        {
            value = oldValue;
        }

        return hasKey;
    }

    public static bool SetString(string key, ref string value)
    {
        string oldValue = string.Empty;
        bool hasKey = false;

        if (PlayerPrefs.HasKey(key))
        {
            oldValue = PlayerPrefs.GetString(key);
            hasKey = true;
        }
        PlayerPrefs.SetString(key, value);

        if (hasKey)
        {
            value = oldValue;
        }

        return hasKey;
    }
}
