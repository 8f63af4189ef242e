/*
 * Wraps a ZimbraSoap built from the given token and configuration and exposes its requests to the
 * rest of the migration code. Account and resource lookups send a request and pass the raw XML
 * response to Users. Users turns every matching element into a ZimbraUser whose fields come from
 * its child "a" elements, keyed by their "n" attribute. All other methods pass their arguments
 * straight through and return the response text unparsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using mireza.Migration.Core;
using mireza.Common;
using NLog;

namespace mireza.Migration.Zimbra
{
    public class ZimbraService
    {
        /// <summary>
        /// Shared by every call. Token state lives in the ZimbraToken it was built with, so a
        /// refresh there affects later requests from this service.
        /// </summary>
        readonly ZimbraSoap _zimbraSoap;

        public ZimbraService(ZimbraToken token,Configuration configuration)
        {
			_zimbraSoap = new ZimbraSoap(token, configuration);

        }

        /// <summary>
        /// Parses the response once and maps each descendant element with the given name, in the
        /// lookup namespace, to a user; no matches gives an empty list. For a user, ut sets
        /// Forename from givenName and Surname from sn; for a resource, Forename comes from sn and
        /// Surname from another lookup attribute. MailAddress is the first mail value.
        /// MailAddresses holds all mail values lowercased in a set, so "A@x" and "a@x" become one
        /// entry. SingleOrDefault throws if an element has two matching attributes.
        /// </summary>
        private List<ZimbraUser> Users(string response, string element, UserType ut)
        {
			XNamespace ns = StringLookup.yu(671879587);

			var xel = XDocument.Parse(response).Descendants(ns + element);

			var users = xel.Select(a => new ZimbraUser
			{
				ExportUserName = a.GetStringAttribute("name"),
				ImportUserName = StringUtil.GetEmailNamePart(a.GetStringAttribute("name")),
				MailAddress = (string)a.Descendants(ns + "a").FirstOrDefault(x => x.Attribute("n").Value.Equals("mail")),

				MailAddresses = new HashSet<string>(
					a.Descendants(ns + "a")
						.Where(x => x.Attribute("n").Value.Equals("mail"))
						.Where(x => x != null).Select(y => y.Value.ToLowerInvariant()).ToList()),

				Forename = ut.Equals(UserType.User) == true ? (string)a.Descendants(ns + "a").FirstOrDefault(x => x.Attribute("n").Value.Equals("givenName")) : (string)a.Descendants(ns + "a").FirstOrDefault(x => x.Attribute("n").Value.Equals("sn")),
				Surname = ut.Equals(UserType.User) == true ? (string)a.Descendants(ns + "a").SingleOrDefault(x => x.Attribute("n").Value.Equals("sn")) : (string)a.Descendants(ns + "a").SingleOrDefault(x => x.Attribute("n").Value.Equals(StringLookup.yu(671882781))),
				Server = (string)a.Descendants(ns + "a").SingleOrDefault(x => x.Attribute("n").Value.Equals("zimbraMailHost")),
				Locale = (string)a.Descendants(ns + "a").SingleOrDefault(x => x.Attribute("n").Value.Equals("zimbraPrefLocale")),
				ObjectType = ut
			}).ToList();

			return users;
		}

		public List<ZimbraUser> GetAccount(string soapUrl, string account)
		{
			var response = _zimbraSoap.SendGetAccount(soapUrl, account);

			return Users(response, "account", UserType.User);
		}

		public List<ZimbraUser> GetResource(string soapUrl, string account)
		{
			var response = _zimbraSoap.SendGetResource(soapUrl, account);

			// Resources use a different element name than accounts, so Users is given that name
			// together with UserType.Resource.
			return Users(response, StringLookup.yu(671879633), UserType.Resource);
		}

		public List<ZimbraUser> GetAllZimbraUsers(string soapUrl, string server, string domain)
		{
			var response = _zimbraSoap.SendGetAllAccounts(soapUrl, server, domain);
			// Whether server and domain are empty decides which request form SendGetAllAccounts
			// builds.
			var users = Users(response, "account", UserType.User);
			return users;
		}

		public List<ZimbraUser> GetAllZimbraResources(string soapUrl, string server, string domain)
		{
			var response = _zimbraSoap.SendGetAllResources(soapUrl, server, domain);
			var users = Users(response, StringLookup.yu(671879633), UserType.Resource);
			return users;
		}

		/// <summary>
		/// The remaining members are one-line forwards that return the raw response XML, which
		/// callers parse themselves.
		/// </summary>
		internal string GetServerInfo(string soap) => _zimbraSoap.SendGetServerInfo(soap);

		internal string GetAccountInfo(string soap, string account) => _zimbraSoap.SendGetAccountInfo(soap, account);

		internal string GetMailbox(string soap, string account) => _zimbraSoap.SendGetMailbox(soap, account);

		internal string GetMailboxSize(string soap, string account) => _zimbraSoap.SendGetMailboxSize(soap, account);

		internal string GetFolders(string soap, string token) => _zimbraSoap.SendGetFolders(soap, token);

		internal string GetTags(string soap, string account) => _zimbraSoap.SendGetTags(soap, account);

		internal string ModifyAccount(string soap, string accountId, string attributes) => _zimbraSoap.SendModifyAccount(soap, accountId, attributes);

		internal string GetAdminInfo(string soap) => _zimbraSoap.SendGetAdminInfo(soap);

		internal string CreateAccount(string soap, int folderId, string token, string view) => _zimbraSoap.SendCreateAccount(soap, folderId, token, view);

		internal string SearchItems(string soap, long start, long end, int folderId, string token, string view) => _zimbraSoap.SendSearchItems(soap, start, end, folderId, token, view);

		internal string GetAllDomains(string soap) => _zimbraSoap.SendGetAllDomains(soap);
	}
}
