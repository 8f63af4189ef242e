/*
 * Static file helpers over Pri.LongPath. They return an empty array, null or false for blank
 * paths, and they log not-found exceptions at trace level instead of throwing them. Other
 * exception types pass through, except in RemoveFileInfoSafe, FileRenameSafe and
 * EnsureSafeFileName, which catch and log everything. FileRenameSafe uses Exists to find a free
 * name, then MoveFileSafe and GetFileInfo to complete the rename.
 */
using Pri.LongPath;
using System;
using System.Text.RegularExpressions;
using NLog;


namespace mireza.Common
{
    public static class SafeFileUtils
    {
        /// <summary>
        /// Chooses the suffix FileRenameSafe adds before the extension. AppendNumber adds none, so
        /// only the numbered fallback applies.
        /// </summary>
        public enum RenameFileType
        {
            AppendCopy,
            AppendNumber,
            AppendLastWriteDate,
            AppendCurrentDate
        }

        private static readonly Logger _logger= LogManager.GetLogger("SafeFileUtils");

        /// <summary>
        /// Only FileNotFoundException is caught, so other exceptions from the directory listing
        /// reach the caller.
        /// </summary>
        public static string[] GetFiles(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return new string[0];
            }

            try
            {
                return Directory.GetFiles(filePath);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                _logger.Trace(ex, "{MethodName}, File not found: {FilePath}", nameof(GetFiles), filePath);
            }

            return new string[0];
        }

        /// <summary>
        /// A blank path gives null rather than an exception.
        /// </summary>
        public static FileInfo GetFileInfo(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            try
            {
                return new FileInfo(filePath);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                _logger.Trace(ex, "{MethodName}, File not found: {FilePath}", nameof(GetFileInfo), filePath);
            }

            return null;
        }

        public static DirectoryInfo GetDirectoryInfo(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                return null;
            }

            try
            {
                return new DirectoryInfo(directory);
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                _logger.Trace(ex, "{MethodName}, Directory not found: {Directory}", nameof(GetDirectoryInfo), directory);
            }

            return null;
        }

        /// <summary>
        /// Blank input counts as not existing.
        /// </summary>
        public static bool Exists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }

            try
            {
                return File.Exists(filePath);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                _logger.Trace(ex, "{MethodName}, File not found: {FilePath}", nameof(Exists), filePath);
            }

            return false;
        }

        public static bool DirectoryExists(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                return false;
            }

            try
            {
                return Directory.Exists(directory);
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                _logger.Trace(ex, "{MethodName}, Directory not found: {Directory}", nameof(DirectoryExists), directory);
            }

            return false;
        }

        /// <summary>
        /// Blank entries are skipped. An exception other than file-not-found stops processing of
        /// the remaining paths.
        /// </summary>
        public static void RemoveFileSafe(params string[] filePaths)
        {
            foreach (var filePath in filePaths)
            {
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    continue;
                }

                try
                {
                    _logger.Trace("Remove file: {FilePath}", filePath);
                    File.Delete(filePath);
                }
                catch (System.IO.FileNotFoundException)
                {
                    _logger.Trace("Remove, File not found: {FilePath}", filePath);
                }            
            }
        }

        /// <summary>
        /// Nothing happens unless both paths are non-blank; a missing source is only traced.
        /// </summary>
        public static void MoveFileSafe(string sourcePath, string destinationPath)
        {
            if (string.IsNullOrWhiteSpace(sourcePath) || string.IsNullOrWhiteSpace(destinationPath))
            {
                return;
            }

            try
            {
                _logger.Trace("{MethodName}: {SourcePath} > {DestinationPath}", nameof(MoveFileSafe), sourcePath, destinationPath);
                File.Move(sourcePath, destinationPath);
            }
            catch (System.IO.FileNotFoundException)
            {
                _logger.Trace("{MethodName}, File not found: {SourcePath}", nameof(MoveFileSafe), sourcePath);
            }
        }

        /// <summary>
        /// The null check runs outside the try, so its outcome is not swallowed. Any failure during
        /// deletion is logged and reported as false.
        /// </summary>
        public static bool RemoveFileInfoSafe(FileInfo file)
        {
            ThrowIf.Argument.IsNull(file, nameof(file));

            var isSuccessful = false;

            // Set before the try so the error log has a value even if reading FullName fails.
            var fileName = string.Empty;
            try
            {
                fileName = file.FullName;
                _logger.Debug("Delete file {FileName}", fileName);
                file.Delete();
                isSuccessful = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to remove file: {FileName}", fileName);
            }

            return isSuccessful;
        }

        /// <summary>
        /// First collapses runs of two or more spaces, then replaces any run of spaces and slashes
        /// around a slash with a single slash. Example: "a  / b" becomes "a / b", then "a/b";
        /// "a//b" becomes "a/b"; a lone "a/b" is unchanged.
        /// </summary>
        public static string SanitiseFolderNameSpaces(string originalName)
        {
            var regex = new Regex("[ /]+?\\/?[/ ]+");
            var multi = new Regex("  +");
            var name = multi.Replace(originalName, " ");
            var clean = regex.Replace(name, @"/");
            return clean.Trim(' ');
        }

        private static string BuildFileName(string name, string suffix, string extension)
        {
            return name + suffix + extension;
        }

        /// <summary>
        ///     Renames a file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="renameType">Type of the rename.</param>
        /// <returns>FileInfo.</returns>
        public static FileInfo FileRenameSafe(string fileName, RenameFileType renameType = RenameFileType.AppendNumber)
        {
            // Caps the numbered candidates tried before giving up.
            int maxAttemptFile = 1000;
            var result = true;
            var file = GetFileInfo(fileName);
            if (file == null)
            {
                return null;
            }
            
            try
            {
                var name = Path.GetFileNameWithoutExtension(file.Name);
                var suffix = string.Empty;
                var looper = true;

                _logger.Trace("Renaming file {FileFullName}", file.FullName);

                switch (renameType)
                {
                    case RenameFileType.AppendCopy:
                        suffix = "_copy";
                        break;

                    // Uses local time. The pattern uses hyphens instead of colons, so the suffix
                    // stays valid in a file name.
                    case RenameFileType.AppendCurrentDate:
                        suffix = "." + System.DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss.fff");
                        break;

                    // Uses the file's own last write time in UTC with the same pattern.
                    case RenameFileType.AppendLastWriteDate:
                        suffix = "." + file.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH-mm-ss.fff");
                        break;

                    case RenameFileType.AppendNumber:
                        suffix = "";
                        break;
                }

                // With AppendNumber the first candidate is the file's own name, which exists, so
                // the loop moves straight to numbered names. Example: "report.txt" tries
                // "report.0.txt", "report.1.txt" and so on, while AppendCopy starts at
                // "report_copy.txt".
                var newFile = Path.Combine(file.DirectoryName, BuildFileName(name, suffix, file.Extension));
                var looperCount = 0;

                // Each existing candidate moves to the next number. Only names ".0" to ".999" are
                // checked before the count passes the cap and the rename is abandoned.
                while (looper)
                {
                    if (Exists(newFile))
                    {
                        newFile = Path.Combine(file.DirectoryName, BuildFileName(name, string.Format("{0}.{1}", suffix, looperCount), file.Extension));
                        looperCount++;
                    }
                    else
                    {
                        looper = false;
                    }

                    if (looperCount > maxAttemptFile)
                    {
                        looper = false;
                        result = false;
                    }
                }

                if (result)
                {
                    MoveFileSafe(file.FullName, newFile);
                    return GetFileInfo(newFile);
                }
                
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to rename file");
            }

            // Reached both when the cap is exceeded and after a caught exception; the same trace
            // message is logged in either case.
            _logger.Trace("Unable to rename file - maxfile number exceeded");

            return null;
        }

        /// <summary>
        ///     Sanitises filenames.
        /// </summary>
        /// <param name="originalFileName">Original name of the file</param>
        /// <returns>string safe for saving on many filesystems.</returns>
        public static string EnsureSafeFileName(string originalFileName)
        {
            // Replaces each invalid file-name or path character, and each space, with '-'.
            // Example: "my file.txt" becomes "my-file.txt". Null or empty input, or a failure,
            // returns the input unchanged.
            try
            {
                if (!string.IsNullOrEmpty(originalFileName))
                {
                    // Regex.Escape keeps the special characters literal inside the character
                    // class.
                    var r = new Regex(string.Format("[{0}]", Regex.Escape(InvalidChars())));
                    return r.Replace(originalFileName, "-");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to GetSafeFileName");
            }

            return originalFileName;
        }

        private static string InvalidChars()
        {
            // Space is added on top of the platform's invalid characters, so spaces are replaced
            // on every platform.
            return GetInvalidFilenameChars() + GetInvalidFilePathChars() + " ";
        }

        private static string GetInvalidFilenameChars()
        {
            // according to https://msdn.microsoft.com/en-gb/library/windows/desktop/aa365247(v=vs.85).aspx#naming_conventions
            return new string(Path.GetInvalidFileNameChars());
        }

        private static string GetInvalidFilePathChars()
        {
            // according to https://msdn.microsoft.com/en-gb/library/windows/desktop/aa365247(v=vs.85).aspx#naming_conventions
            return new string(Path.GetInvalidPathChars());
        }
    }
}
