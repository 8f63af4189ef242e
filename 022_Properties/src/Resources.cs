using System.Drawing;

/// <summary>
/// Texts and images of the console's upgrade and update-check screens, read from the console's
/// resources (the same resource set as Icons).
/// </summary>
internal static class Resources
{
    internal static string ZenroVoException_VersionisEmptyorNull => GetString(nameof(ZenroVoException_VersionisEmptyorNull));
    internal static string ZenroVoMessage_CannotDetermineVersion => GetString(nameof(ZenroVoMessage_CannotDetermineVersion));
    internal static string MachineUpdaterForm_AfterUpgradeFailedMessage => GetString(nameof(MachineUpdaterForm_AfterUpgradeFailedMessage));
    internal static string MachineUpdaterForm_AfterUpgradeSuccessMessage => GetString(nameof(MachineUpdaterForm_AfterUpgradeSuccessMessage));
    internal static string MachineUpdaterForm_ErrorMessage => GetString(nameof(MachineUpdaterForm_ErrorMessage));
    internal static string MachineUpdaterForm_ErrorUpgraderInstaller => GetString(nameof(MachineUpdaterForm_ErrorUpgraderInstaller));
    internal static string MachineUpdaterForm_ExitConfirmation => GetString(nameof(MachineUpdaterForm_ExitConfirmation));
    internal static string MachineUpdaterForm_InvalidPassword => GetString(nameof(MachineUpdaterForm_InvalidPassword));
    internal static string MachineUpdaterForm_InvalidUpdaterUrl => GetString(nameof(MachineUpdaterForm_InvalidUpdaterUrl));
    internal static string MachineUpdaterForm_InvalidUserName => GetString(nameof(MachineUpdaterForm_InvalidUserName));
    internal static string MachineUpdaterForm_UpgradeInProgress => GetString(nameof(MachineUpdaterForm_UpgradeInProgress));

    internal static Icon check_mark => (Icon)Icons.GetResourceManager().GetObject("statusOk", Icons.GetResourceCulture());
    internal static Icon updating => (Icon)Icons.GetResourceManager().GetObject("inProgress", Icons.GetResourceCulture());
    internal static Icon failed => (Icon)Icons.GetResourceManager().GetObject("statusError", Icons.GetResourceCulture());
    internal static Icon not_updated => (Icon)Icons.GetResourceManager().GetObject("pending", Icons.GetResourceCulture());
    internal static Image working => Icons.GetProgressImage();

    private static string GetString(string name) => Icons.GetResourceManager().GetString(name, Icons.GetResourceCulture());
}
