using System.ComponentModel;

namespace mireza.Migration.Core.Enums
{
   /// <summary>
   /// Description attributes give display text. The members take the values 0 and 1 in declared
   /// order.
   /// </summary>
   public enum MigrationType
   {
      [Description("Normal Migration")]
      RunMigration,
      [Description("Failed Items Only")]
      RunFailedItemsOnly,
      Initial,
      Documents,
      DomainToDomainWorkspace,
      Upload,
      CreateMigration,
      Restore,
      BackupRestore,
      /// <summary>An environment scan of files (the file report then shows permissions).</summary>
      FileScan
   }
}
