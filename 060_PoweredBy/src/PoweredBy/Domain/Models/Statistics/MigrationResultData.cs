namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Represents a user for whom a migration error has occurred.
/// </summary>
public class MigrationResultData
{
    /// <summary>
    /// Gets or sets the more detailed type of migration.
    /// For statistics the meaning of this field is different from exceptions.
    /// For exception it represents the type of the exception ( aka InvalidMailDomain ).
    /// For statistics it represents the page executor.
    /// </summary>
    public string DetailedType { get; set; }

    /// <summary>
    /// Gets or sets code ( -1 for Exception or Fail Status or Error for Global Exception).
    /// </summary>
    public int Code { get; set; }

    /// <summary>
    /// Gets or sets user identifier.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets error reason.
    /// </summary>
    public string Reason { get; set; }

    /// <summary>
    /// Gets or sets detailed result information.
    /// </summary>
    public string Details { get; set; }

    /// <summary>
    /// Gets or sets the user identifier that performed the migration processing.
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether details should be shown.
    /// </summary>
    public bool ShowDetails { get; set; }

    /// <summary>
    /// Gets or sets internally user id that performed the migration processing.
    /// </summary>
    public string InternalUserId { get; set; }
}
