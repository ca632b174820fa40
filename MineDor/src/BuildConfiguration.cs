namespace MineDor;

/// <summary>The build flavour: Debug builds are development builds, with the log viewer and log decryption.</summary>
public static class BuildConfiguration
{
#if DEBUG
    public const string ConfigurationName = "Debug";
    public const string EnvironmentName = "Development";
#else
    public const string ConfigurationName = "Release";
    public const string EnvironmentName = "Production";
#endif

    public static bool AllowLogDecryption => EnvironmentName != "Production";
    public static bool ShowLogViewer => AllowLogDecryption;
}
