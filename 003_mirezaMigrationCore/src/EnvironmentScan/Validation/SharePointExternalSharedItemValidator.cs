/*
 * Adds a Permissions limitation to SharePoint report items marked as shared externally; any other
 * item gets an empty list.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Validates SharePoint externaly shared limitations in report
    /// </summary>
    public class SharePointExternalSharedItemValidator : AbstractScanItemValidator
    {
        public SharePointExternalSharedItemValidator()
        {
        }

        public override List<LimitationData> Validate(ReportItemBase item)
        {
            Init(item);
            // Uses as rather than a cast, so non-SharePoint items pass without an exception.
            SharePoint.SharePointReportItem spItem = item as SharePoint.SharePointReportItem;
            if (spItem != null && spItem.SharedExternally)
            {
                _result.Add(new LimitationData(LimitationState.Permissions, "Externally shared"));
            }

            return _result;
        }
    }
}
