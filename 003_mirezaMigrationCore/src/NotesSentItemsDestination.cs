/*
 * Where Notes sent items go: Sent Items, a folder inside Sent Items, or their original folder.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
	public enum NotesSentItemsDestination
	{
		[Description("Sent Items")]
		SentItemsOnly,
		[Description("Folder Within Sent Items")]
		SentItemsFolder,
		[Description("Original Folder")]
		OriginalFolder,
	}
}
