/*
 * Checks a Box report item for two limitations: a Permissions entry when it has external
 * collaborators, and an Invalid entry when its name has the .url extension.
 */
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Validates Box specific limitations in report
    /// </summary>
    public class BoxItemValidator : AbstractScanItemValidator
    {
        public BoxItemValidator()
        {
        }

        public override List<LimitationData> Validate(ReportItemBase item)
        {
            Init(item);

            // Direct cast after Init, so a non-Box item throws InvalidCastException.
            Box.BoxReportItem boxItem = (Box.BoxReportItem)item;
            List<string> collabs = boxItem.ExternalCollaborators;
            // A null or empty collaborator list adds nothing.
            if (collabs != null && collabs.Any())
            {
                _result.Add(new LimitationData(LimitationState.Permissions, "Externally shared"));
            }

            string ext = mireza.Common.StringUtil.GetExtensionSafe(boxItem.ItemName);
            // The comparison is exact and case-sensitive.
            if (!string.IsNullOrEmpty(ext) && ext.Equals(".url"))
            {
                _result.Add(new LimitationData(LimitationState.Invalid, "Unsupported file extension"));
            }

            return _result;
        }
    }
}
