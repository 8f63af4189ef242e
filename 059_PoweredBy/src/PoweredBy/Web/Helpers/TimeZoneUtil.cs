/*
 * Turns time zone names into dropdown items for MVC views, keeping each list in a static field
 * that is filled on the first call and returned as is on later calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace PoweredBy.Web.Helpers
{
	public static class TimeZoneUtil
	{
		/// <summary>
		/// Stays null until the first call, then is shared by every caller in the process.
		/// </summary>
		private static IEnumerable<SelectListItem> _windowsTzMapSelectItems;
		private static IEnumerable<SelectListItem> _googleTzSelectItems;

		public static IEnumerable<SelectListItem> GetWindowsTzMapSelectItems()
		{
			if (_windowsTzMapSelectItems == null) {
				// Value and Text both hold the key, so the posted value equals the shown name.
				_windowsTzMapSelectItems = mireza.Common.TimeZoneUtil.WindowsMap.Keys.Select(x => new SelectListItem {Value = x, Text = x});
			}
			return _windowsTzMapSelectItems;
		}

		public static IEnumerable<SelectListItem> GetGoolgeTimeZoneSelectItems()
		{
			if (_googleTzSelectItems == null) {
				_googleTzSelectItems = mireza.Common.TimeZoneUtil.GetSortedOlsonTimeZones()
					.Select(x => new SelectListItem {Value = x, Text = x});
			}
			return _googleTzSelectItems;
		}

	}
}
