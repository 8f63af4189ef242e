/*
 * Carries the fields a client sends to add or update one migration item: its user types, names,
 * paths, password and per-workload flags. Each flag, type and Id is nullable, so a request can
 * leave it out and it stays null rather than defaulting to false or zero. Unlike the read model it
 * has no hypermedia.
 */
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.ZenroVoApi.MigrationItems;

public class AddUpdateMigrationItemModel
{
    /// <summary>
    /// Null when the item has no id yet, as when adding rather than updating.
    /// </summary>
    public int? Id { get; set; }

    public UserType? ExportType { get; set; }

    public UserType? ImportType { get; set; }

    public bool? Migrate { get; set; }

    public string ExportName { get; set; }

    public string ImportName { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string Password { get; set; }

    public bool? Priority { get; set; }

    public string DocumentsPath { get; set; }

    public string ArchivePath { get; set; }

    public bool? Mail { get; set; }

    public bool? Contacts { get; set; }

    public bool? Tasks { get; set; }

    public bool? Drive { get; set; }

    public bool? Calendar { get; set; }

    public bool? Channels { get; set; }

    public bool? Sites { get; set; }

    public bool? Notes { get; set; }

    public bool? SendEmailOnComplete { get; set; }

    public string ObjectRef { get; set; } //<- aka email for o365

    public string ImportObjectRef { get; set; } //<- aka email for o365

    /// <summary>
    /// Gets or sets the drive destination path.
    /// </summary>
    /// <value>
    /// The drive destination path.
    /// </value>
    public string DocumentsDestinationPath { get; set; }
}
