/*
 * Flags Box items that have external collaborators or a .box-notes extension; the two checks are
 * independent, so an item can get both limitations.
 */
using mireza.Migration.Core.EnvironmentScan.Box;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
	public class BoxItemValidator : AbstractScanItemValidator
	{
		public BoxItemValidator() { }

		public override List<LimitationData> Validate(ReportItemBase item)
		{
			Init(item);

			// Direct cast: an item that is not a BoxReportItem throws InvalidCastException.
			var i = (BoxReportItem)item;

			var externalCollaborators = i.ExternalCollaborators;
			if (externalCollaborators != null && externalCollaborators.Any())
			{
				_result.Add(new LimitationData(LimitationState.Permissions, "This item has external collaborators that will not be migrated"));
			}

			var extension = mireza.Common.StringUtil.GetExtensionSafe(i.ItemName);
			// Equals is an ordinal, case-sensitive comparison, so only the exact lower-case
			// extension matches.
			if (!string.IsNullOrEmpty(extension) && extension.Equals(".box-notes"))
			{
				_result.Add(new LimitationData(LimitationState.Invalid, "The Box API does not expose the .box-notes file type"));
			}

			return _result;
		}
	}
}
