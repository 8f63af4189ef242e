/*
 * Mail folder categories; Other covers any folder outside the four named ones.
 */
namespace mireza.Migration.Core.Enums
{
	public enum FolderLocation
	{
		Inbox,
		Sent,
		Drafts,
		Deleted,
		Other
	}
}
