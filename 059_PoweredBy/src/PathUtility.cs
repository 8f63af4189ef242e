using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Web;

internal sealed class PathUtility
{
    /// <summary>
    /// Безопаснго объединяет два пути. Защита от использования Path.Combine() с относительными путями, ../../../
    /// </summary>
    /// <param name="root">Канонический путь</param>
    /// <param name="extension">Путь к файлу</param>
    public static string CombineSafePath(string root, string extension)
    {
        var absolutePath = Path.GetFullPath(Path.Combine(root, extension));

        // The separator is appended so that "C:\data2" is not taken as lying inside "C:\data".
        var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
        if (absolutePath != root && !absolutePath.StartsWith(rootWithSeparator)) throw new ArgumentException($"Invalid path: {extension}");

        return absolutePath;
    }
}
