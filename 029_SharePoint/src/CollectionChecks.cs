/*
 * Null-rejecting helpers that test lists and arrays for contents or fetch a first element; each
 * throws ArgumentNullException on null input rather than treating it as empty.
 */
using Microsoft.SharePoint.Client;
using NLog;
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Authentication;
using mireza.Migration.SharePoint.Common.Interfaces;
using Localization = mireza.Migration.SharePoint.Properties.Resources;

internal static class CollectionChecks {
	internal static bool HasItems<T>(List<T> items) {
		if (items == null) {
			throw new ArgumentNullException();
		}
		return !(items.Count == 0);
	}
	internal static T FirstItemOrDefault<T>(List<T> items) {
		if (items == null) {
			throw new ArgumentNullException();
		}
		// An empty list yields default(T), null for reference types and 0 for int, so an empty
		// list can't be told from one whose first item is that default.
		return items.Count > 0 ? items[0] : default(T);
	}
	internal static bool HasElements<T>(T[] elements) {
		if (elements == null) {
			throw new ArgumentNullException();
		}
		return !(elements.Length == 0);
	}
}
