// Stand-in for the Burn engine's API (WixToolset.BootstrapperApplicationApi): the values that the
// installer's bootstrapper application uses.
namespace WixToolset.BootstrapperApplicationApi
{
    /// <summary>What the bundle was started to do, or what the application plans.</summary>
    public enum LaunchAction
    {
        Unknown,
        Help,
        Uninstall,
        Install,
        Repair,
    }

    /// <summary>Level of a line in the bundle log.</summary>
    public enum LogLevel
    {
        Standard,
        Error,
    }

    /// <summary>Scope of a plan.</summary>
    public enum BundleScope
    {
        Default,
    }

    /// <summary>State of a package found by detect.</summary>
    public enum PackageState
    {
        Unknown,
        Absent,
        Present,
    }

    /// <summary>State asked for a package or a related bundle by plan.</summary>
    public enum RequestState
    {
        None,
        Absent,
        Present,
    }
}
