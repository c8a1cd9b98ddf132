/// <summary>
/// The app's bundle version, shown on the title and option screens.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string version = "1.0";
}
