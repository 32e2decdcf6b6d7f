using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Statistics kept by key. A total covers every session; a saved total is kept in PlayerPrefs
/// under "Stat_" + key and carries on from its stored value. A level statistic covers one level,
/// always starts from its initial value and names the total it counts towards.
/// </summary>
public class Statistics
{
    private const string PrefsPrefix = "Stat_";

    private class Statistic
    {
        public float value;
        public bool isTotal;
        public string totalKey;
    }

    private static Dictionary<string, Statistic> statistics = new Dictionary<string, Statistic>();

    public static void SetupStatistic(string key, float initialValue, bool saved, bool isTotal)
    {
        SetupStatistic(key, initialValue, saved, isTotal, null);
    }

    /// <summary>
    /// Setting up a key again replaces it. A level statistic's total must be set up first.
    /// </summary>
    public static void SetupStatistic(string key, float initialValue, bool saved, bool isTotal, string totalKey)
    {
        Statistic statistic = new Statistic();
        statistic.value = initialValue;
        statistic.isTotal = isTotal;
        statistic.totalKey = isTotal ? null : totalKey;

        if (isTotal && saved)
        {
            string prefsKey = PrefsPrefix + key;
            if (PlayerPrefs.HasKey(prefsKey))
            {
                statistic.value = PlayerPrefs.GetFloat(prefsKey, initialValue);
            }
            else
            {
                PlayerPrefs.SetFloat(prefsKey, initialValue);
            }
        }

        if (!string.IsNullOrEmpty(statistic.totalKey))
        {
            Statistic total;
            if (!statistics.TryGetValue(statistic.totalKey, out total) || !total.isTotal)
            {
                Debug.LogError(string.Format("Statistics: {0} names {1} as its total, which is not a total set up before it", key, statistic.totalKey));
            }
        }

        statistics[key] = statistic;
    }
}
