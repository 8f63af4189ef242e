/*
 * Flags a Dropbox report item with a Permissions limitation when its users are not all from the
 * same team.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Validates Dropbox files containing a shared link with external users
    /// </summary>
    public class DropboxExtenalSharedLinkValidator : AbstractScanItemValidator
    {

        public DropboxExtenalSharedLinkValidator()
        {
        }

        public override List<LimitationData> Validate(ReportItemBase item)
        {
            // Uses as plus a null check, so a wrong type throws InvalidCastException before
            // _result or Init is touched.
            Dropbox.DropboxReportItem ddrp = item as Dropbox.DropboxReportItem;
            if (ddrp == null)
                throw new InvalidCastException("item is not of type Dropbox.DropboxReportItem");

            _result = new List<LimitationData>();
            Init(item);

            // Items whose users all share one team return an empty list.
            if (!ddrp.AllUsersFromSameTeam)
            {
                _result.Add(new LimitationData(LimitationState.Permissions, "External-link sharing"));
            }

            return _result;
        }
    }
}
