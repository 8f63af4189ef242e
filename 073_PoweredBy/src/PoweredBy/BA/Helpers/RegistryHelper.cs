using System.Diagnostics.CodeAnalysis;
using mireza.Common;
using Microsoft.Win32;

namespace PoweredBy.BA.Helpers;

/// <summary>
/// A helper class to read PoweredBy's data from the Windows Registry.
/// </summary>
internal static class RegistryHelper
{
    private const string POSTGRES_INSTALLATION_REG_KEY = @"SOFTWARE\PostgreSQL\Installations\";
    private const string CLOUD_TECHNOLOGY_SOLUTIONS_INSTALLATION_REG_KEY = @"SOFTWARE\Cloud Technology Solutions\Installation";

    /// <summary>
    /// Reads key value from the registry.
    /// </summary>
    /// <param name="registryPath"> The path to the registry.</param>
    /// <returns>The value of the key.</returns>
    public static RegistryKey? ReadRegKey(string registryPath)
    {
        ThrowIf.Argument.IsEmpty(registryPath, nameof(registryPath));

        // The 64-bit view is tried first and the 32-bit view only when the key is absent there, so
        // a key present in both views is read from the 64-bit one. Returns null when neither view
        // has it, and the caller owns the returned key.
        return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)!.OpenSubKey(registryPath) ??
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryPath);
    }

    /// <summary>
    /// Checks if PostgreSQL is installed.
    /// </summary>
    /// <returns>A flag that indicates whether PostgreSQL is installed.</returns>
    public static bool IsPostgreInstalled() => !string.IsNullOrEmpty(GetPostgreInstalledVersion());

    /// <summary>
    /// Gets the installed version of PostgreSQL.
    /// </summary>
    /// <returns>Installed version of PostgreSQL.</returns>
    public static string GetPostgreInstalledVersion()
    {
        var postgresKey = ReadRegKey(POSTGRES_INSTALLATION_REG_KEY);

        // Stays empty when no installation key exists or the first one has no Version, which
        // IsPostgreInstalled reads as not installed.
        var installedVersion = string.Empty;
        if (postgresKey != null)
        {
            var subKeys = postgresKey.GetSubKeyNames();
            // Only the first installation subkey that opens is read, and any other installed
            // versions are not considered.
            foreach (var subKey in subKeys)
            {
                using (var key = postgresKey.OpenSubKey(subKey))
                {
                    if (key != null)
                    {
                        installedVersion = key.GetValue("Version")?.ToString() ?? string.Empty;
                        // Example: a Version of "16.4-1" is cut to "16.4-" and then split at the
                        // dash, giving "16.4". "17.11-2" is cut to "17.11", which has no dash.
                        if (installedVersion!.Length > 5)
                        {
                            installedVersion = installedVersion!.Substring(0, 5).Trim();
                        }

                        if (installedVersion.Contains('-'))
                        {
                            installedVersion = installedVersion.Split('-')[0];
                        }

                        break;
                    }
                }
            }
        }

        return installedVersion!;
    }

    /// <summary>
    /// Returns the Service ID value from the first installation subkey that opens, in the same
    /// order GetPostgreInstalledVersion walks them.
    /// </summary>
    public static string GetPostgreServiceId()
    {
        var postgresKey = ReadRegKey(POSTGRES_INSTALLATION_REG_KEY);

        var serviceId = string.Empty;
        var subKeys = postgresKey!.GetSubKeyNames();
        foreach (var subKey in subKeys)
        {
            using (var key = postgresKey.OpenSubKey(subKey))
            {
                if (key != null)
                {
                    serviceId = key.GetValue("Service ID")?.ToString();
                    break;
                }
            }
        }

        return serviceId!;
    }

    public static string? GetConnectionStringPostgreSql()
    {
        var registryKey = RegistryHelper.ReadRegKey(CLOUD_TECHNOLOGY_SOLUTIONS_INSTALLATION_REG_KEY);

        // Null when the installation key or its PostgreDB value is absent.
        return registryKey?.GetValue("PostgreDB")?.ToString();
    }
}
