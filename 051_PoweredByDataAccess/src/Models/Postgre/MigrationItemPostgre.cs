/*
 * Adapts a MigrationItem for Postgres by copying its fields onto a MigrationItemBase-derived type,
 * with ExportType and ImportType stored as integers under explicit Postgres field names.
 */
using NpgsqlTypes;
using Newtonsoft.Json;

namespace PoweredBy.DataAccess.Models.Postgre;

public class MigrationItemPostgre : MigrationItemBase
{
    public MigrationItemPostgre()
    {
    }
        
        
    /// <summary>
    /// Copies field by field, so a property added to MigrationItem is not carried over until a line
    /// is added here; reference values such as strings are shared, not cloned.
    /// </summary>
    public MigrationItemPostgre(MigrationItem migrationItem)
    {
        Id = migrationItem.Id;
        IdField = migrationItem.IdField;
        ConfigurationId = migrationItem.ConfigurationId;
        // The casts store the enum's underlying number, so renumbering the enum changes what these
        // values mean.
        ExportType = (int)migrationItem.ExportType;
        ImportType = (int)migrationItem.ImportType;
        Migrate = migrationItem.Migrate;
        ExportName = migrationItem.ExportName;
        Name = migrationItem.Name;
        Description = migrationItem.Description;
        ImportName = migrationItem.ImportName;
        Priority = migrationItem.Priority;
        Password = migrationItem.Password;
        DocumentsPath = migrationItem.DocumentsPath;
        DocumentsDestinationPath = migrationItem.DocumentsDestinationPath;
        ArchivePath = migrationItem.ArchivePath;
        Mail = migrationItem.Mail;
        Contacts = migrationItem.Contacts;
        Tasks = migrationItem.Tasks;
        Drive = migrationItem.Drive;
        Channels = migrationItem.Channels;
        Calendar = migrationItem.Calendar;
        Sites = migrationItem.Sites;
        Notes = migrationItem.Notes;
        ObjectRef = migrationItem.ObjectRef;
        ImportObjectRef = migrationItem.ImportObjectRef;
        LinksParser = migrationItem.LinksParser;
    }

    /// <summary>
    /// PgName ties this property to the Postgres field named ExportType.
    /// </summary>
    [PgName("ExportType")]
    public int ExportType { get; set; }

    [PgName("ImportType")]
    public int ImportType { get; set; }
}
