/*
 * What a scan covers; the Both member's Description reads "All", not "Both".
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.ComponentModel;

namespace mireza.Migration.Core.EnvironmentScan
{
    public enum ScanSourceOption
    {
        [Description("All")]
        Both,
        [Description("Email")]
        Email,
        [Description("File")]
        File
    }
}
