/*
 * Carries Zimbra-specific user data on top of BasicUser: a server, a UserType value and a locale,
 * each a plain read/write property with no checks.
 */
namespace mireza.Migration.Zimbra
{
	using Core;

	public class ZimbraUser : BasicUser
    {
        public ZimbraUser()
        {
        }

        private string server;

        public string Server
        {
            get { return this.server; }
            set { this.server = value; }
        }

        private UserType objecttype;

        public UserType ObjectType
        {
            get { return this.objecttype; }
            set { this.objecttype = value; }
        }

        private string locale;

        public string Locale
        {
            get { return this.locale; }
            set { this.locale = value; }
        }
    }
}
