namespace PoweredBy.DataAccess.Models;

/// <summary>
/// An archived run of a configuration: when it ran, between which platforms and for which
/// destination domain, its summary (serialized ArchiveSummaryData) and the label users give it.
/// </summary>
public class ArchiveEntry
{
    public int Id { get; set; }
    public Guid ConfigurationId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public string SourcePlatform { get; set; }
    public string DestinationPlatform { get; set; }
    public string DestinationDomain { get; set; }
    public string SerializedArchiveSummaryData { get; set; }
    public string EditableLabel { get; set; }
    public bool ItemResultsArchived { get; set; }
}
