// Stand-in for the Unity engine: Analytics (nothing is sent).
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null) { return AnalyticsResult.NotInitialized; }
    }
}
