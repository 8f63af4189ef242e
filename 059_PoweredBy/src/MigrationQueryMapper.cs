/*
 * Turns table and search parameters from the web layer into a MigrationListQuery, translating
 * paging, the four status flags and the sort direction string.
 */
using mireza.Migration.Core;

using PoweredBy.Common.Models;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Progress;

using System.Collections.Generic;

internal static class MigrationQueryMapper
{
	internal static MigrationListQuery ToMigrationQuery(MigrationDataTableParameters mDTParams)
	{
		// The page index is DisplayStart divided by DisplayLength, rounded up: start 20 with
		// length 10 gives 2; start 25 with length 10 gives 2, then 3. A zero start skips the
		// division, but a zero length with a non-zero start throws DivideByZeroException.
		int page = mDTParams.DisplayStart == 0 ? 0 : mDTParams.DisplayStart / mDTParams.DisplayLength;

		if (mDTParams.DisplayStart != 0 && (mDTParams.DisplayStart % mDTParams.DisplayLength) > 0)
		{
			page++;
		}

		var statuses = new List<MigrationState>();
		// When all four flags are set the list stays empty, and it is also empty when none are
		// set; otherwise it holds only the states of the set flags, with Completed adding both
		// Success and Warning.
		if (!mDTParams.Completed || !mDTParams.Failed || !mDTParams.Waiting || !mDTParams.InProgress)
		{
			if (mDTParams.Completed)
			{
				statuses.Add(MigrationState.Success); // completed
				statuses.Add(MigrationState.Warning); // finished with warnings
			}

			if (mDTParams.Failed)
			{
				statuses.Add(MigrationState.Failed);
			}

			if (mDTParams.Waiting)
			{
				statuses.Add(MigrationState.Waiting);
			}

			if (mDTParams.InProgress)
			{
				statuses.Add(MigrationState.InProgress);
			}
		}

		// Only a case-insensitive "asc" gives ascending; any other value, including null, gives
		// descending.
		var sortDirection = string.Compare(mDTParams.SortingDirection, "asc", System.StringComparison.CurrentCultureIgnoreCase) == 0 ? SortDirection.Ascending : SortDirection.Descending;

		var result = new MigrationListQuery();
		result.SetSortField(mDTParams.SortingColumn);
		result.SetPageSize(mDTParams.DisplayLength);
		result.SetPageNumber(page);
		result.SetSortDirection(sortDirection);
		result.SetSearchText(mDTParams.Search);
		result.SetMigrationStates(statuses);

		return result;
	}

	internal static MigrationListQuery ToProgressQuery(SearchItemsParamsModel searchParams)
	{
		var statuses = new List<MigrationState>();
		if (!searchParams.Completed || !searchParams.Failed || !searchParams.Waiting || !searchParams.InProgress)
		{
			if (searchParams.Completed)
			{
				statuses.Add(MigrationState.Success); // completed
				statuses.Add(MigrationState.Warning); // finished with warnings
			}

			if (searchParams.Failed)
			{
				statuses.Add(MigrationState.Failed);
			}

			if (searchParams.Waiting)
			{
				statuses.Add(MigrationState.Waiting);
			}

			if (searchParams.InProgress)
			{
				statuses.Add(MigrationState.InProgress);
			}
		}

		var sortDirection = string.Compare(searchParams.SortDirection, "asc", System.StringComparison.CurrentCultureIgnoreCase) == 0 ? SortDirection.Ascending : SortDirection.Descending;

		var result = new MigrationListQuery();
		result.SetSortField(searchParams.SortColumn);
		result.SetPageSize(searchParams.PageSize);
		// The page number is passed through as given, with no computation from an offset.
		result.SetPageNumber(searchParams.PageNumber);
		result.SetSortDirection(sortDirection);
		result.SetSearchText(searchParams.SearchText);
		result.SetMigrationStates(statuses);

		return result;
	}
}
