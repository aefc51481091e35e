// Stand-in for Microsoft.AppCenter.Analytics: events are written to the debug output and sent nowhere.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
            => System.Diagnostics.Debug.WriteLine($"Analytics event: {name}");
    }
}
