/*
 * Time zone reading under the WMI class Win32_TimeZone, holding only its caption as a string.
 */
namespace mireza.Migration.Core.Windows.WorkstationHealth.Models;

using mireza.Migration.Core.Windows.WorkstationHealth.Attributes;

[WmiClass("Win32_TimeZone")]
public class TimeZoneInfoModel : WmiInfoModel
{
    public override string Title => "Time zone";

    [SystemInfoProperty]
    public string Caption { get; set; }
}
