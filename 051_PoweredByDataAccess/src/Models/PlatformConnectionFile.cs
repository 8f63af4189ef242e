/*
 * Holds a file attached to a connection: its name, the setting property it belongs to, and its raw
 * bytes.
 */
namespace PoweredBy.DataAccess.Models;
public class PlatformConnectionFile : EntityBase<int>
{
    public int ConnectionId { get; set; }
    public string Name { get; set; }
    public string SettingPropertyName { get; set; }
    public byte[] Data { get; set; }
}
