using System;
using System.ComponentModel.DataAnnotations;
using PoweredBy.Domain.Platforms;

namespace PoweredBy.Web.Models.ZenroVoApi.Migrations;

/// <summary>
/// Request body for creating a migration. Validation happens through DataAnnotations attributes.
/// </summary>
public class NewMigrationDataModel
{
    /// <summary>
    /// Gets or sets the Power Gateways project identifier.
    /// </summary>
    /// <value>
    /// The Power Gateways project identifier.
    /// </value>
    [Required]
    public Guid ProjectId { get; set; }

    /// <summary>
    /// Gets or sets the name of the migration.
    /// </summary>
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the source platform to migrate information from.
    /// </summary>
    /// <value>
    /// The source platform.
    /// </value>
    [Required]
    public SourcePlatform Source { get; set; }

    /// <summary>
    /// Gets or sets the destination platform to migrate information to.
    /// </summary>
    /// <value>
    /// The destination platform.
    /// </value>
    [Required]
    public DestinationPlatform Destination { get; set; }

    /// <summary>
    /// Gets or sets the source platform migration settings.
    /// </summary>
    /// <value>
    /// The source settings.
    /// </value>
    [Required]
    public object SourceSettings { get; set; }

    /// <summary>
    /// Gets or sets the destination platform migration settings.
    /// </summary>
    /// <value>
    /// The destination settings.
    /// </value>
    [Required]
    public object DestinationSettings { get; set; }

    /// <summary>
    /// Gets or sets the migration general data.
    /// </summary>
    /// <value>
    /// The general data.
    /// </value>
    public object GeneralSettings { get; set; }
}
