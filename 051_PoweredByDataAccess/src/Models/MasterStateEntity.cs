namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A piece of the primary service's state stored for its machine (Data, serialized), so that it
/// can be picked up again after a restart. Id is the state's name and the machine name,
/// "&lt;state&gt;_&lt;machine&gt;" (e.g. "IOverallMigrationsState_MS01").
/// </summary>
public class MasterStateEntity
{
    public string Id { get; set; }
    public string MachineName { get; set; }
    public string Data { get; set; }
}
