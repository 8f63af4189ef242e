using PoweredBy.BA.Helpers;
using PoweredBy.BA.Utilities;

namespace PoweredBy.BA.Shared.Models;

/// <summary>
/// Names under which the installed web app is reached, as the finish screen uses them to open it.
/// </summary>
public static class Variables
{
	/// <summary>
	/// The product's own host name, which the installer maps to this machine in the hosts file
	/// (HostFileHelper.RegisterThisMachine).
	/// </summary>
	public static string MelveviaDomain => HostFileHelper.HOSTNAME;

	/// <summary>
	/// This machine's name, with its domain, as the installer gives it to the packages (HOSTNAME).
	/// </summary>
	public static string Hostname => SettingsManager.GetMachineName();
}
