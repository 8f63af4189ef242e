using mireza.Migration.Core;
using System.IO;

namespace mireza.Migration.Google.RestoreBackup.Interfaces
{
    /// <summary>
    /// Export document logic for backup and restore from Cloud bucket into Google Drive.
    /// </summary>
    public interface IBackupRestoreDocumentExporter
    {
        /// <summary>
        /// Backup restore the documents
        /// </summary>
        void Process();

        /// <summary>
        /// defines a stream from where file exporter can read.
        /// </summary>
        /// <param name="tempFile">if set, file shall be processed from this temporary location and deleted upon completion</param>
        Stream GetFileStream(InternalDocument document, string tempFile);
    }
}
