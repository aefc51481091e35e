namespace Pridavex.Core.Misc;

/// <summary>
/// Facts about the platform the app runs on.
/// </summary>
public static class RuntimeInfo
{
    /// <summary>
    /// True when the app should use the iOS look; false on Android.
    /// </summary>
    public static bool IosFlavor { get; }
}
