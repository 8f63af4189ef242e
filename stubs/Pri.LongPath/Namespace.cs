// Stand-in for Pri.LongPath (long-path File/Directory/Path/FileInfo/DirectoryInfo), which no
// registry serves. Mono and .NET Framework 4.8 with long-path support take long paths in
// System.IO itself, so the stand-in hands everything on to System.IO: it redefines none of the
// System.IO names, and `using Pri.LongPath;` followed by File, Directory, Path, FileInfo,
// DirectoryInfo or FileSystemInfo resolves to System.IO (a global using of the engine).
namespace Pri.LongPath
{
    /// <summary>Gives the namespace Pri.LongPath a type, so that `using Pri.LongPath;` compiles.</summary>
    internal static class NamespaceAnchor
    {
    }
}
