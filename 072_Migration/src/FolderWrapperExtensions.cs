/*
 * Extension methods that wrap PST library Folder objects in FolderWrapper instances, either one at
 * a time or as a presized list that keeps the input order.
 */
using System.Collections.Generic;
using mireza.Migration.Pst.Wrappers;
using Independentsoft.Pst;

internal static class FolderWrapperExtensions
{
	internal static IFolderWrapper AsWrapper(this Folder value)
	{
		return new FolderWrapper(value);
	}

	internal static IList<IFolderWrapper> AsWrappers(this IList<Folder> value)
	{
		var retVal = new List<IFolderWrapper>(value.Count);

		foreach (var folder in value)
		{
			retVal.Add(new FolderWrapper(folder));
		}

		return retVal;
	}
}
