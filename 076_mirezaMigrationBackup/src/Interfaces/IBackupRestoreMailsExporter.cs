/*
 * Contract for the mail side of a restore, run through one Process call.
 */
namespace mireza.Migration.Backup.Interfaces
{
    public interface IBackupRestoreMailsExporter
    {
        void Process();
    }
}
