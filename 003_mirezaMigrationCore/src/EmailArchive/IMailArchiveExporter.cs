/*
 * Exports a mail archive, read either from a file path or from an open stream, into a named
 * folder.
 */
using System.IO;

namespace mireza.Migration.Core.EmailArchive
{
    public interface IMailArchiveExporter
    {
        void ProcessFile(string filePath, string folderName, bool hasCachedLabels = false);
        void ProcessVaultStream(Stream stream, string filePath, string folderName, bool hasCachedLabels = false);
    }
}
