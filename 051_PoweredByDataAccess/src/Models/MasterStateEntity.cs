namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A piece of the primary service's state stored for its machine (Data, serialized), so that it
/// can be picked up again after a restart.
/// </summary>
public class MasterStateEntity
{
    public int Id { get; set; }
    public string MachineName { get; set; }
    public string Data { get; set; }
}
