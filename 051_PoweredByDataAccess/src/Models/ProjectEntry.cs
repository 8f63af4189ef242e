namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A migration project of a customer, keyed by the destination domain it migrates into. Data
/// holds the project's extra settings as JSON (for example the data of an incomplete project).
/// </summary>
public class ProjectEntry : EntityBase<Guid>
{
    public Guid CustomerId { get; set; }
    public string Name { get; set; }
    public string Domain { get; set; }
    public DateTime CreatedOn { get; set; }
    public Guid CreatedBy { get; set; }
    public bool IsArchived { get; set; }
    public bool MarkedForDeletion { get; set; }
    public bool HasFullDomainStats { get; set; }
    public bool IncompleteConnections { get; set; }
    public bool StoreHistoryInSqlite { get; set; }
    public double SizeToEstimate { get; set; }
    public string Data { get; set; }
}
