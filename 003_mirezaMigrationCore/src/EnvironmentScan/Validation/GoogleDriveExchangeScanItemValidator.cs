/*
 * Checks a Google Drive report item for three independent limitations, each adding one entry: more
 * than one parent folder, a native Google document whose size is unknown, and external sharing.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Validates Google Drive limitations in report
    /// </summary>
    public class GoogleDriveExchangeScanItemValidator : AbstractScanItemValidator
    {
        public GoogleDriveExchangeScanItemValidator()
            : base()
        {
        }

        public override List<LimitationData> Validate(ReportItemBase item)
        {
            Init(item);

            // Direct cast after Init, so a non-Drive item throws InvalidCastException.
            var driveItem = (GoogleDrive.DriveReportItem)item;
            // A null or single-parent list adds nothing; two or more parents add the Parents
            // entry.
            if (driveItem.ParentIds != null &&
                driveItem.ParentIds.Count > 1)
            {
                _result.Add(new LimitationData(LimitationState.Parents, "Item content absent from all parent folders"));
            }

            if (driveItem.IsGoogleDocument)
            {
                _result.Add(new LimitationData(LimitationState.UnknownSize, "Size of native Google document can't be determined"));
            }

            if (driveItem.IsExternallyShared)
            {
                _result.Add(new LimitationData(LimitationState.Permissions, "Externally shared"));
            }
            return _result;
        }
    }
}
