namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A customer (tenant) of the platform: its contact details and the URL its cloud logging goes
/// to.
/// </summary>
public class CustomerEntry : EntityBase<Guid>
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string Address { get; set; }
    public string Phone { get; set; }
    public string CloudLoggingUrl { get; set; }
}
