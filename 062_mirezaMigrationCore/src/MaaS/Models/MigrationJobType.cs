/*
 * Lists the MaaS job kinds for archive, restore and backup work.
 */
namespace mireza.Migration.Core.MaaS.Models
{
   public enum MigrationJobType
   {
      Archive,
      Restore,
      ArchiveVault,
      InitialBackup,
      RestoreBackup
   }
}
