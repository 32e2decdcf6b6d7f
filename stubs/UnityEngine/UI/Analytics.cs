// Stand-in for the Unity engine: Unity Analytics. Events are recorded here and nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    /// <summary>A custom event as it was reported: its name and a copy of its data.</summary>
    public sealed class RecordedEvent
    {
        public readonly string name;
        public readonly Dictionary<string, object> data;

        internal RecordedEvent(string name, IDictionary<string, object> eventData)
        {
            this.name = name;
            data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
        }
    }

    public static class Analytics
    {
        static readonly List<RecordedEvent> recorded = new List<RecordedEvent>();

        /// <summary>Every custom event reported since the last reset, in order.</summary>
        public static IReadOnlyList<RecordedEvent> RecordedEvents { get { return recorded; } }

        /// <summary>The user id last set, or null.</summary>
        public static string UserId { get; private set; }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            recorded.Add(new RecordedEvent(customEventName, eventData));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserId(string userId)
        {
            UserId = userId;
            return AnalyticsResult.Ok;
        }

        static void ResetStatics()
        {
            recorded.Clear();
            UserId = null;
        }
    }
}
