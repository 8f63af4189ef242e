/*
 * Runs a document export and gives a stream for one document, given a temporary file name.
 */
using mireza.Migration.Core;
using System.IO;

namespace mireza.Migration.Backup.Interfaces
{
    public interface IBackupRestoreDocumentExporter
    {
        void Process();

        Stream GetFileStream(InternalDocument document, string tempFile);
    }
}
