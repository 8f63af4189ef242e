/*
 * Where Notes names are resolved: the destination system, the Notes internet address, or nowhere.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
	public enum NotesNameResolution
	{
		[Description("Destination System")]
		DestinationSystem,
		[Description("Notes Internet Address")]
		InternetAddress,
		[Description("None")]
		None,
	}
}
