/*
 * Holds the string values used for Google Calendar ACL roles and for the user or domain scope of
 * an ACL entry.
 */
namespace mireza.Migration.Google
{
	public class GoogleCalendarConstants
	{
		public class Role
		{
			public const string Writer = "writer";
			public const string Reader = "reader";
			public const string Owner = "owner";
			public const string FreeBusyReader = "freeBusyReader";
		}

		public class Scope
		{
			public const string User = "user";
			public const string Domain = "domain";
		}
	}
}
