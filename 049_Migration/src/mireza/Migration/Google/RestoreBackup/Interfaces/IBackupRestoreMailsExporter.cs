/*
 * Defines the single Process entry point of the mail restore.
 */
namespace mireza.Migration.Google.RestoreBackup.Interfaces
{
    public interface IBackupRestoreMailsExporter
    {
        void Process();
    }
}
