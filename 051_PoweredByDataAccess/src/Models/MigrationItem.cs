using mireza.Migration.Core;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// One user, mailbox or document set of a configuration, as the web app and the services work with
/// it. The export and import types are enums here; MigrationItemPostgre stores them as ints.
/// </summary>
public class MigrationItem : MigrationItemBase
{
    public UserType ExportType { get; set; }

    public UserType ImportType { get; set; }

    /// <summary>
    /// Whether the user gets an e-mail when this item's migration completes
    /// (ChangeSendEmailOnComplete sets it for a set of items).
    /// </summary>
    public bool SendEmailOnComplete { get; set; }
}
