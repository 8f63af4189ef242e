namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A file that belongs to a configuration (for example an uploaded user list or a key file),
/// stored by name with its content.
/// </summary>
public class ConfigurationFile : EntityBase<int>
{
    public Guid ConfigurationId { get; set; }
    public string Name { get; set; }
    public byte[] Data { get; set; }
}
