/*
 * Adds a permissions limitation for SharePoint items shared externally.
 */
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
	public class SharePointExternalSharedItemValidator : AbstractScanItemValidator
	{
		public SharePointExternalSharedItemValidator() { }

		public override List<LimitationData> Validate(ReportItemBase item)
		{
			Init(item);

			// Uses an as-cast, so a non-SharePoint item gets an empty list instead of an
			// exception.
			var i = item as SharePointReportItem;
			if (i != null && i.SharedExternally)
			{
				_result.Add(new LimitationData(LimitationState.Permissions, "This item has external collaborators that will not be migrated"));
			}

			return _result;
		}
	}
}
