/*
 * Holds the game's version strings and, once per run, reads the bundled build ID and version and
 * compares them with the version recorded by the previous run. ReadBuildInfo guards itself with
 * HasReadBuildInfo and is called by both queries, so the stored setting is read before it is
 * overwritten with the current version.
 */
using UnityEngine;

using Rewired;
using UnityEngine.EventSystems;


public class PaintTheTownRed : MonoBehaviour
{
    public const string LastBuildRanSetting = "LastBuildRan";

    static bool HasReadBuildInfo;
    static string LastRunVersion;

    public static void ReadBuildInfo()
    {
        if (!HasReadBuildInfo)
        {
            RuntimeBuildID = "Unknown Build ID";
            TextAsset buildText = Resources.Load("BuildID") as TextAsset;
            if (buildText != null)
            {
                string[] splits = buildText.text.Split('\n');
                // The BuildID text resource needs at least two newline-separated lines, build ID
                // then version; otherwise the build ID stays "Unknown Build ID" and RuntimeVersion
                // keeps its default.
                if (splits.Length > 1)
                {
                    RuntimeBuildID = splits[0];
                    RuntimeVersion = splits[1];
                }
            }

            if (SettingsManager.HasSetting(LastBuildRanSetting))
            {
                LastRunVersion = SettingsManager.GetString(LastBuildRanSetting);
            }
            // The current version is saved after the old one is read, so LastRunVersion holds the
            // previous run's value for the whole session.
            SettingsManager.SaveSetting(LastBuildRanSetting, RuntimeVersion);

            HasReadBuildInfo = true;
        }
    }

    public static bool FirstRunOfVersion()
    {
        ReadBuildInfo();
        // True when no earlier run was recorded or its version differs.
        return LastRunVersion == null || LastRunVersion != RuntimeVersion;
    }

    public static bool LastRunVersionWasEarlierThan(string compareToVersion)
    {
        ReadBuildInfo();
        if (LastRunVersion != null)
        {
            string[] versionSplit = LastRunVersion.Split('.');
            string[] compareSplit = compareToVersion.Split('.');
            int lengthToCheck = versionSplit.Length;
            int compareLength = compareSplit.Length;

            for (int i = 0; i < lengthToCheck; i++)
            {
                if (i >= compareLength)
                {
                    return false;
                }

                int lastRunInt;
                if (int.TryParse(versionSplit[i], out lastRunInt))
                {
                    int compareInt;
                    if (int.TryParse(compareSplit[i], out compareInt))
                    {
                        if (lastRunInt < compareInt)
                        {
                            return true;
                        }
                        else if (lastRunInt > compareInt)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // If compareToVersion's number is incorrectly formatted, assume LastRunVersion was earlier than it.
                        return true;
                    }
                }
                else
                {
                    // If LastRunVersion's version number is incorrectly formatted, assume LastRunVersion was earlier than compareToVersion.
                    return true;
                }
            }
            return lengthToCheck < compareLength;
        }
        // No recorded previous run counts as earlier.
        return true;
    }


    public static string Version = "0.2.4";
    public static string EarlyAccessVersionNumber = "2";
    public static string RuntimeVersion = "0.2.4";
    public static string RuntimeBuildID = "Unknown";
}
