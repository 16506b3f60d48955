// Stand-in for the Unity engine: Analytics (nothing is sent).
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) { }
    }
}
