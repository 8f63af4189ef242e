/*
 * One file-scan error message; AddError also sets UserId, ScanType and UserLevelError.
 */
using mireza.Common;
using mireza.Migration.Core.Enums;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.File
{
    public class ScanErrorEntity : EnvironmentScanInternalBase
    {
        public string Message { get; set; }  
    }
}
