// Stand-in for Unity's UnityEngine.Analytics.AnalyticsCommon: a plain setting; nothing is ever sent.
namespace UnityEngine.Analytics
{
    public static class AnalyticsCommon
    {
        public static bool ugsAnalyticsEnabled { get; set; } = true;
    }
}
