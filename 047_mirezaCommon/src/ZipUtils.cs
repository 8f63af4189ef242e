using ICSharpCode.SharpZipLib.Zip;

namespace mireza.Common
{
    /// <summary>
    /// Zip archives of files and streams (SharpZipLib). Entries are stored flat under their file
    /// names unless keepFolderStructure is set, which keeps each file's path below the folder the
    /// files have in common. Levels go from 0 (store) to 9 (smallest); zip64 forces the 64-bit
    /// format needed past 4 GiB.
    /// </summary>
    public static class ZipUtils
    {
        /// <summary>
        /// A file of that name in a folder describes the folder and is not zipped with it.
        /// </summary>
        public const string MetaFileName = "zip.meta";

        public const int DefaultLevel = 5;

        public static void AddStreamToZipFile(ZipOutputStream zipOutputStream, string entryName, Stream content)
        {
            var entry = new ZipEntry(ZipEntry.CleanName(entryName)) { DateTime = DateTime.Now };
            zipOutputStream.PutNextEntry(entry);
            if (content != null)
            {
                if (content.CanSeek)
                {
                    content.Position = 0;
                }

                content.CopyTo(zipOutputStream);
            }

            zipOutputStream.CloseEntry();
        }

        /// <summary>
        /// Writes the files that exist into a new zip file (replacing one that is there).
        /// </summary>
        public static void ZipFiles(string zipFileName, IEnumerable<FileInfo> files, bool keepFolderStructure = false, int level = DefaultLevel, bool zip64 = false)
        {
            using (var output = File.Create(zipFileName))
            {
                WriteZip(output, files?.Select(f => f.FullName), keepFolderStructure, level, zip64, true);
            }
        }

        /// <summary>
        /// Zips the files that exist into the stream, which stays open and is rewound; false when
        /// none of them exists (the stream is then left empty).
        /// </summary>
        public static bool ZipFilesToStream(Stream output, IEnumerable<string> files, bool keepFolderStructure, int level = DefaultLevel, bool zip64 = false)
        {
            var existing = files?.Where(File.Exists).ToList() ?? new List<string>();
            if (existing.Count == 0)
            {
                return false;
            }

            WriteZip(output, existing, keepFolderStructure, level, zip64, false);
            if (output.CanSeek)
            {
                output.Position = 0;
            }

            return true;
        }

        public static bool ZipFilesToStream(Stream output, IEnumerable<FileInfo> files, bool keepFolderStructure, int level = DefaultLevel, bool zip64 = false)
        {
            return ZipFilesToStream(output, files?.Select(f => f.FullName), keepFolderStructure, level, zip64);
        }

        /// <summary>
        /// Zips the files into tempFilePath and gives that file opened for reading; the file is
        /// deleted when the stream is closed.
        /// </summary>
        public static Stream ZipFilesAndReturnStream(string tempFilePath, IEnumerable<FileInfo> files, bool keepFolderStructure, int level = DefaultLevel, bool zip64 = false)
        {
            ZipFiles(tempFilePath, files, keepFolderStructure, level, zip64);
            return new FileStream(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 81920, FileOptions.DeleteOnClose);
        }

        public static Stream ZipFilesAndReturnStream(string tempFilePath, IEnumerable<string> files, bool keepFolderStructure, int level = DefaultLevel, bool zip64 = false)
        {
            return ZipFilesAndReturnStream(tempFilePath, files?.Select(f => new FileInfo(f)), keepFolderStructure, level, zip64);
        }

        /// <summary>
        /// A zip, in memory and rewound, holding the input stream as one entry; closeInput closes
        /// the input afterwards.
        /// </summary>
        public static Stream ZipStream(Stream input, string entryName, int level = DefaultLevel, bool closeInput = false)
        {
            var output = new MemoryStream();
            using (var zip = new ZipOutputStream(output) { IsStreamOwner = false })
            {
                zip.SetLevel(level);
                AddStreamToZipFile(zip, entryName, input);
                zip.Finish();
            }

            if (closeInput)
            {
                input?.Dispose();
            }

            output.Position = 0;
            return output;
        }

        private static void WriteZip(Stream output, IEnumerable<string> files, bool keepFolderStructure, int level, bool zip64, bool ownsOutput)
        {
            var paths = files?.Where(File.Exists).Select(Path.GetFullPath).ToList() ?? new List<string>();
            var baseFolder = keepFolderStructure ? CommonFolder(paths) : null;
            using (var zip = new ZipOutputStream(output) { IsStreamOwner = ownsOutput })
            {
                zip.SetLevel(Math.Max(0, Math.Min(9, level)));
                zip.UseZip64 = zip64 ? UseZip64.On : UseZip64.Dynamic;
                foreach (var path in paths)
                {
                    var name = baseFolder == null ? Path.GetFileName(path) : path.Substring(baseFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    using (var content = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        var entry = new ZipEntry(ZipEntry.CleanName(name)) { DateTime = File.GetLastWriteTime(path), Size = content.Length };
                        zip.PutNextEntry(entry);
                        content.CopyTo(zip);
                        zip.CloseEntry();
                    }
                }

                zip.Finish();
            }
        }

        private static string CommonFolder(IList<string> paths)
        {
            if (paths.Count == 0)
            {
                return null;
            }

            var common = Path.GetDirectoryName(paths[0]);
            foreach (var path in paths.Skip(1))
            {
                while (common != null && !path.StartsWith(common + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    common = Path.GetDirectoryName(common);
                }
            }

            return common;
        }
    }
}
