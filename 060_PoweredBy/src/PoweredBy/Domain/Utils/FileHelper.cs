using System;
using System.IO;
using System.Linq;

namespace PoweredBy.Domain.Utils;

public class FileHelper
{
    private static readonly char[] PathSeparators = { '\\', '/' };
    private static readonly char[] InvalidFileNamechars = Path.GetInvalidFileNameChars();

    private static readonly StringComparison FileSystemComparison =
        Environment.OSVersion.Platform == PlatformID.Win32NT ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    /// <summary>
    /// .NET Framework has no Path.IsPathFullyQualified: a path is fully qualified when it names its
    /// root completely ("/x", "C:\\x", "C:/x", "\\\\server\\share"), not relative to a current
    /// drive or directory ("C:x", "\\x" on Windows).
    /// </summary>
    private static bool IsPathFullyQualified( string path )
    {
        if ( Environment.OSVersion.Platform != PlatformID.Win32NT )
        {
            return path.StartsWith( "/" , StringComparison.Ordinal );
        }

        if ( path.Length >= 3 && char.IsLetter( path[0] ) && path[1] == ':' && ( path[2] == '\\' || path[2] == '/' ) )
        {
            return true;
        }

        return path.Length >= 2 && ( path[0] == '\\' || path[0] == '/' ) && ( path[1] == '\\' || path[1] == '/' );
    }

    /// <summary>
    /// Safely constructs the full path of a relative path based on a provided base path,
    /// preventing potential directory traversal attacks and validating for invalid file names.
    /// </summary>
    /// <param name="basePath">The root directory for the operation. Must be a valid, non-empty path.</param>
    /// <param name="relativePath">The relative path of the file or folder to construct.</param>
    /// <returns>The full and safe path.</returns>
    /// <exception cref="ArgumentException">Thrown if <paramref name="basePath"/> is null or whitespace.</exception>
    /// <exception cref="InvalidFilePathException">
    /// Thrown if:
    /// <list type="bullet">
    ///     <item><paramref name="relativePath"/> is an absolute path.</item>
    ///     <item><paramref name="relativePath"/> attempts directory traversal (e.g., "..").</item>
    ///     <item>A segment of <paramref name="relativePath"/> has an invalid name.</item>
    /// </list>
    /// </exception>
    public static string GetSafeFullPath( string basePath , string relativePath )
    {
        // Requiring a fully qualified base keeps the later prefix check independent of the current
        // directory.
        if ( string.IsNullOrWhiteSpace( basePath ) || !IsPathFullyQualified( basePath ) )
        {
            throw new ArgumentException( "Base path cannot be empty and must be an absolute path." , nameof( basePath ) );
        }

        // The relative path must not be null/empty and must not be an absolute path itself.
        if ( string.IsNullOrWhiteSpace( relativePath ) || Path.IsPathRooted( relativePath ) )
        {
            throw new InvalidFilePathException( "Invalid relative path." );
        }

        // Validate each segment of the relative path
        var segments = relativePath.Split( PathSeparators );
        // Empty segments reject doubled or trailing separators such as "a//b" or "a/"; a trailing
        // dot also rejects "." and "..", and a trailing space or dot rejects names Windows would
        // silently trim.
        if ( segments.Any( s => string.IsNullOrWhiteSpace( s ) || s.EndsWith( " " , StringComparison.Ordinal ) || s.EndsWith( "." , StringComparison.Ordinal ) || s.IndexOfAny( InvalidFileNamechars ) >= 0 ) )
        {
            throw new InvalidFilePathException( "Invalid relative path." );
        }

        // Normalize the base path to ensure a consistent prefix for comparison.
        var normalizedBase = Path.GetFullPath( basePath + Path.DirectorySeparatorChar );

        // Combine the normalized base with the relative path and get the full, absolute path.
        // This resolves any ".." sequences.
        var fullPath = Path.GetFullPath( Path.Combine( normalizedBase , relativePath ) );

        // The final resolved path must start with our safe base path.
        if ( !fullPath.StartsWith( normalizedBase , FileSystemComparison ) )
        {
            // This is the critical check for directory traversal.
            throw new InvalidFilePathException( "Invalid relative path." );
        }

        // The result is always strictly inside the base, never the base itself, because an empty
        // relative path is rejected.
        return fullPath;
    }
}
