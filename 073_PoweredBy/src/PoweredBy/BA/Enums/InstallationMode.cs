/*
 * Seven installation modes; Unknown is zero, so a default value reads Unknown.
 */
using System.Diagnostics.CodeAnalysis;


namespace PoweredBy.BA.Enums
{
    public enum InstallationMode
    {
        Unknown,
        Install,
        Uninstall,
        Update,
        Modify,
        Repair,
        Cancel,
    }
}
