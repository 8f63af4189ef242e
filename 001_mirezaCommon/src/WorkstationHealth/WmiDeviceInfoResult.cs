/*
 * A name and value string pair from a WMI device query.
 */
namespace mireza.Common.WorkstationHealth {
  public class WmiDeviceInfoResult {
    public WmiDeviceInfoResult() {}
    public string Name { get; set; }
    public string Value { get; set; }
  }
}
