/*
 * Extends BasicUser with the mail server, the user or resource kind, and the locale that
 * ZimbraService.Users fills in.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Zimbra
{
	public class ZimbraUser : BasicUser
	{
		private string _server;

		public string Server
		{
			get => _server;
			set => _server = value;
		}

		private UserType _objecytTpe;

		public UserType ObjectType
		{
			get => _objecytTpe;
			set => _objecytTpe = value;
		}

		private string _locale;

		public string Locale
		{
			get => _locale;
			set => _locale = value;
		}
	}
}
