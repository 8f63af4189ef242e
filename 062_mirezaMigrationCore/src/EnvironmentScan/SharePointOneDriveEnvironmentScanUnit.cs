/*
 * A scan unit for one SharePoint or OneDrive item. It adds the library, inheritance text, a
 * checked-out flag and per-level permission counts to the base unit; the levels match
 * SharePointPermissionCount except NotFound. The second constructor passes a validation result to
 * the base.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.EnvironmentScan.Validation;
using CsvHelper.Configuration.Attributes;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class SharePointOneDriveEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        public SharePointOneDriveEnvironmentScanUnit() { }

        public SharePointOneDriveEnvironmentScanUnit(ScanItemValidationResult validationResult)
            : base(validationResult) { }

        public string Library { get; set; }

        public string Inheritance { get; set; }

        public bool IsCheckedOut { get; set; }

        public long FullControl { get; set; }

        public long Design { get; set; }

        public long Edit { get; set; }

        public long Contribute { get; set; }

        public long Read { get; set; }

        public long Viewer { get; set; }


    }
}
