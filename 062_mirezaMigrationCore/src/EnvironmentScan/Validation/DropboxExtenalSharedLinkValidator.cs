/*
 * Adds a permissions limitation when a Dropbox item's users are not all from the same team.
 */
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
	public class DropboxExtenalSharedLinkValidator : AbstractScanItemValidator
	{
		public DropboxExtenalSharedLinkValidator() { }

		public override List<LimitationData> Validate(ReportItemBase item)
		{
			// The as-cast yields null for both a null item and a non-Dropbox item, and either one
			// throws InvalidCastException before Init runs.
			var d = item as DropboxReportItem;
			if (d == null)
			{
				throw new InvalidCastException("Item is not a Dropbox item");
			}

			_result = new List<LimitationData>();

			Init(item);

			if (!d.AllUsersFromSameTeam)
			{
				_result.Add(new LimitationData(LimitationState.Permissions, "This item has external shared links to other Dropbox Teams. The links will be removed from the item."));
			}

			return _result;
		}
	}
}
