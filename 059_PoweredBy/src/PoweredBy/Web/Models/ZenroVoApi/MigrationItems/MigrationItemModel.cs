using System;
using mireza.Migration.Core;
using Newtonsoft.Json;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.MigrationItems;

/// <summary>
/// HAL resource for a single migration item, located under its migration.
/// </summary>
public class MigrationItemModel : Representation
{
    public MigrationItemModel()
    {
        Rel = LinkTemplates.MigrationItems.Item.Rel;
    }

    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the id of the migration
    /// </summary>
    /// <value>
    /// The migration identifier.
    /// </value>
    [JsonIgnore]
    public Guid ConfigurationId { get; set; }

    public UserType ExportType { get; set; }

    public UserType ImportType { get; set; }

    public bool Migrate { get; set; }

    public string ExportName { get; set; }

    public string ImportName { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the drive destination path.
    /// </summary>
    /// <value>
    /// The drive destination path.
    /// </value>
    public string DocumentsDestinationPath { get; set; }

    public string Password { get; set; }

    public bool Priority { get; set; }

    public string DocumentsPath { get; set; }

    public string ArchivePath { get; set; }

    public bool Mail { get; set; }

    public bool Contacts { get; set; }

    public bool Channels { get; set; }

    public bool Tasks { get; set; }

    public bool Drive { get; set; }

    public bool Calendar { get; set; }

    public bool Sites { get; set; }

    public bool Notes { get; set; }

    public bool SendEmailOnComplete { get; set; }

    public string ObjectRef { get; set; } //aka email for o365

    public string ImportObjectRef { get; set; } //<- aka email for o365

    /// <summary>
    /// Creates the hypermedia elements.
    /// </summary>
    protected override void CreateHypermedia()
    {
        // Both ConfigurationId and Id must be set before the links are created, or the href will
        // point at the wrong item.
        Href = LinkTemplates.MigrationItems.Item.CreateLink(new
            {
                MigrationId = ConfigurationId,
                ItemId = Id
            }
        ).Href;
    }
}
