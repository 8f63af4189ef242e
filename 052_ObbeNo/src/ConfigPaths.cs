/*
 * Builds the path of the config.json file inside a given directory.
 */
using System.IO;

internal sealed class ConfigPaths
{
    internal static string CombineConfigPath(string directory)
    {
        return Path.Combine(directory, "config.json");
    }
}
