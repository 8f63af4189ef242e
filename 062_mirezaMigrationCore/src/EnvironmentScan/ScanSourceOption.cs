/*
 * Scan sources: Both, Email and File carry Description labels and the values 0 to 2, and All
 * through TopFolder follow implicitly as 3 to 9.
 */
using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum ScanSourceOption
    {
        [Description("All")]
        Both = 0,
        [Description("Email")]
        Email = 1,
        [Description("File")]
        File = 2,
        All,
        Archive,
        FileScanningOnly,
        FullScan,
        MailScanOnly,
        Mailbox,
        TopFolder
    }
}
