/*
 * Lists the two ways of exporting Gmail mail, each with a display name given by its Description
 * attribute.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
	public enum GoogleExportEmailApi
	{
		[Description("IMAP")]
		Imap,

		[Description("Gmail API")]
		GMailAPI
	}
}
