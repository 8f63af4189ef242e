/*
 * Flags Google Drive items for three independent conditions: more than one parent folder, Google's
 * own document format, and external sharing. Each hit appends a limitation, so an item can carry
 * all three.
 */
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
	public class GoogleDriveExchangeScanItemValidator : AbstractScanItemValidator
	{
		public GoogleDriveExchangeScanItemValidator()
		{ }

		public override System.Collections.Generic.List<LimitationData> Validate(ReportItemBase item)
		{
			Init(item);

			// Direct cast, so a non-Drive item throws InvalidCastException after Init has run.
			var i = (DriveReportItem)item;

			// A null ParentIds is treated as no parents; one parent is not flagged, only two or
			// more.
			if (i.ParentIds != null &&
				i.ParentIds.Count > 1)
			{
				_result.Add(new LimitationData(LimitationState.Parents, "Known limitation for this scan type: Migration will not preserve the multiple parent folders for this item, the parent folders data is being stored in the item description for reference"));
			}

			if (i.IsGoogleDocument)
			{
				_result.Add(new LimitationData(LimitationState.UnknownSize, "Known limitation for this scan type: File with Google proprietary format, full file size not known, and can't be migrated using Google Drive API"));
			}

			if (i.IsExternallyShared)
			{
				_result.Add(new LimitationData(LimitationState.Permissions, "This item has external collaborators that will not be migrated"));
			}

			return _result;
		}
	}
}
