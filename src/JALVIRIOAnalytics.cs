using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

/// <summary>
/// The game's analytics calls. Unity events go to Unity Analytics as custom events. There is no
/// Google library in the project, so a Google event goes the same way, as a custom event under
/// its own name carrying category "Google", its label and, when given, its value.
/// </summary>
public class JALVIRIOAnalytics
{
    public const string GoogleCategory = "Google";

    public static void SetUserInformation()
    {
        Analytics.SetUserId(SystemInfo.deviceUniqueIdentifier);
    }

    public static void LogGoogleEvent(string eventName, string label)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("category", GoogleCategory);
        parameters.Add("label", label);
        LogUnityEvent(eventName, parameters);
    }

    public static void LogGoogleEvent(string eventName, string label, int value)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("category", GoogleCategory);
        parameters.Add("label", label);
        parameters.Add("value", value);
        LogUnityEvent(eventName, parameters);
    }

    public static void LogUnityEvent(string eventName, Dictionary<string, object> parameters)
    {
        AnalyticsResult result = Analytics.CustomEvent(eventName, parameters);
        if (result != AnalyticsResult.Ok)
        {
            Debug.LogWarning(string.Format("Analytics event {0} not sent: {1}", eventName, result));
        }
    }
}
