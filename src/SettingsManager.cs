/*
 * Static layer over PlayerPrefs that adds change notification. Each SaveSetting overload reads the
 * stored value, writes only when the new value differs, and then calls the handlers registered for
 * that key with the old and new values boxed. SetDefaultSetting seeds a key only when it is absent
 * and saves to disk at once, while SaveSetting leaves the disk write to WriteChanges. The getters
 * return PlayerPrefs' defaults (0, 0, empty string, false) for missing keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class SettingsManager 
{
    public delegate void HandleSettingModified( string key, object oldValue, object newValue );
    /// <summary>
    /// One multicast delegate per key; RegisterHandler combines handlers into it and
    /// DeregisterHandler removes them.
    /// </summary>
    public static Dictionary<string, HandleSettingModified> settingChangeHandlers = new Dictionary<string, HandleSettingModified>();
	
    public static void WriteChanges()
    {
        PlayerPrefs.Save();
    }

    public static void SaveSetting(string settingName, float value)
    {
        float oldValue = GetFloat(settingName);

        // Exact float comparison; a missing key reads as 0, so saving 0 to a new key neither
        // writes nor notifies.
        if (oldValue != value)
        {
            // Handlers receive the value boxed as this overload's type, so
            // JALVIRIOSoundManager.SettingsChanged, which casts to float, needs volume settings
            // saved through this float overload.
            Debug.Log(string.Format("SettingsManager.SaveSetting {0} : {1} to {2}", settingName, oldValue, value));
            PlayerPrefs.SetFloat(settingName, value);
            // we don't write to disk here- SetFloat doesn't affect a disk on PC anyway (yet)
            ChangedSetting(settingName, oldValue, value);
        }
    }
    public static void SaveSetting(string settingName, int value)
    {
        int oldValue = GetInt(settingName);

        if (oldValue != value)
        {
            Debug.Log(string.Format("SettingsManager.SaveSetting {0} : {1} to {2}", settingName, oldValue, value));
            PlayerPrefs.SetInt(settingName, value);
            // we don't write to disk here- SetFloat doesn't affect a disk on PC anyway (yet)
            ChangedSetting(settingName, oldValue, value);
        }
    }
    public static void SaveSetting(string settingName, string value)
    {
        string oldValue = GetString(settingName);

        if (oldValue != value)
        {
            Debug.Log(string.Format("SettingsManager.SaveSetting {0} : {1} to {2}", settingName, oldValue, value));
            PlayerPrefs.SetString(settingName, value);
            // we don't write to disk here- SetFloat doesn't affect a disk on PC anyway (yet)
            ChangedSetting(settingName, oldValue, value);
        }
    }
    public static void SaveSetting(string settingName, bool value)
    {
        bool oldValue = GetBool(settingName);

        if (oldValue != value)
        {
            Debug.Log(string.Format("SettingsManager.SaveSetting {0} : {1} to {2}", settingName, oldValue, value));
            // Stored as 1 or 0; GetBool treats only exactly 1 as true.
            PlayerPrefs.SetInt(settingName, (value ? 1 : 0));
            // we don't write to disk here- SetFloat doesn't affect a disk on PC anyway (yet)
            ChangedSetting(settingName, oldValue, value);
        }
    }

    public static float GetFloat(string settingName)
    {
        return PlayerPrefs.GetFloat(settingName);
    }
    public static int GetInt(string settingName)
    {
        return PlayerPrefs.GetInt(settingName);
    }
    public static string GetString(string settingName)
    {
        return PlayerPrefs.GetString(settingName);
    }
    public static bool GetBool(string settingName)
    {
        // Any other stored int, including a missing key's 0, reads as false.
        return PlayerPrefs.GetInt(settingName) == 1;
    }

    public static bool HasSetting(string settingName)
    {
        return PlayerPrefs.HasKey(settingName);
    }
    /// <summary>
    /// Writes the default only when the key is absent, so a saved user value survives every call;
    /// JALVIRIOSoundManager.Awake uses this to seed the volume keys at 1.0 before reading them.
    /// </summary>
    public static void SetDefaultSetting(string settingName, float defaultValue)
    {
        if (!PlayerPrefs.HasKey(settingName))
        {
            PlayerPrefs.SetFloat(settingName, defaultValue);
            WriteChanges();
        }
    }
    public static void SetDefaultSetting(string settingName, int defaultValue)
    {
        if (!PlayerPrefs.HasKey(settingName))
        {
            PlayerPrefs.SetInt(settingName, defaultValue);
            WriteChanges();
        }
    }
    public static void SetDefaultSetting(string settingName, string defaultValue)
    {
        if (!PlayerPrefs.HasKey(settingName))
        {
            PlayerPrefs.SetString(settingName, defaultValue);
            WriteChanges();
        }
    }
    public static void SetDefaultSetting(string settingName, bool defaultValue)
    {
        if (!PlayerPrefs.HasKey(settingName))
        {
            PlayerPrefs.SetInt(settingName, (defaultValue ? 1 : 0));
            WriteChanges();
        }
    }

    public static void RegisterHandler(string key, HandleSettingModified settingHandler)
    {
        if (!settingChangeHandlers.ContainsKey(key))
        {
            settingChangeHandlers[key] = settingHandler;
        }
        else
        {
            settingChangeHandlers[key] += settingHandler;
        }
    }

    public static void DeregisterHandler(string key, HandleSettingModified settingHandler)
    {
        // The key must already have an entry, because the indexer read throws otherwise; removing
        // the last handler stores null, which ChangedSetting checks for.
        settingChangeHandlers[key] -= settingHandler;
    }

    private static void ChangedSetting(string key, object oldValue, object newValue)
    {
        HandleSettingModified onChange;
        // A key with no registered handlers is skipped silently.
        if (settingChangeHandlers.TryGetValue(key, out onChange))
        {
            if (onChange != null)
            {
                onChange(key, oldValue, newValue);
            }
        }
    }
}
