namespace PoweredBy.Domain.Models.CoExistence;

/// <summary>
/// An Exchange organization relationship (free/busy sharing) between the tenant and a remote
/// domain, as the co-existence PowerShell functions return it.
/// </summary>
public class OfficeCoExistenceRelationship
{
    public string Identity { get; set; }

    public string Name { get; set; }

    public List<string> DomainNames { get; set; } = new List<string>();

    public bool Enabled { get; set; }

    public override string ToString()
    {
        return $"{Name} ({string.Join(", ", DomainNames)}), enabled: {Enabled}";
    }
}
