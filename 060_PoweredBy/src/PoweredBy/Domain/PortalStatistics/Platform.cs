/*
 * Name-and-count pair for portal statistics; the name starts empty and the count at zero, and both
 * are freely settable with no validation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace PoweredBy.Domain.PortalStatistics;

public class Platform
{
    public Platform()
    {
    } 
    private string _name = string.Empty;
    public string Name
    {
        get => _name;
        set => _name = value;
    }
    
    private int _count;
    public int Count
    {
        get => _count;
        set => _count = value;
    }
}
