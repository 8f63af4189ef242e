/*
 * A name and value pair, both held as strings.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth;

public class WmiDeviceInfoResult
{
    public string Name { get; set; }
    public string Value { get; set; }
}
