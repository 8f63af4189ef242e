/*
 * Wraps a ZimbraSoap client, built from an authentication token and the configuration, and exposes
 * one method per SOAP request. Most methods return the raw response XML for callers to parse. The
 * account and resource lookups instead pass the response to GetUsers, which builds a ZimbraUser
 * from each account or calendar resource element in the account namespace. ZimbraFolder uses this
 * class for item lists and for the tag list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using mireza.Migration.Core;
using mireza.Common;

namespace mireza.Migration.Zimbra
{
    
    public class ZimbraService
    {
       
        /// <summary>
        /// This is the only state, so every request made through one service shares the same token
        /// and configuration.
        /// </summary>
        private readonly ZimbraSoap _soap;

        public ZimbraService(ZimbraToken token, Configuration configuration)
        {
           _soap = new ZimbraSoap(token, configuration);
        }

        /// <summary>
        /// Returns a list even for one account, because GetUsers yields every account element in
        /// the response.
        /// </summary>
        public List<ZimbraUser> GetAccount(string soapUrl, string account)
        {
            var xml = _soap.SendAdminRequest(soapUrl,account);
            return GetUsers(xml, ZimbraConstants.ELEMENT_ACCOUNT, UserType.User);
        }
        /// <summary>
        /// Reads calendar resource elements but marks them UserType.User. GetUsers therefore takes
        /// their names from givenName and displayName, as for users.
        /// </summary>
        public List<ZimbraUser> GetResource(string soapUrl, string account)
        {
            var xml = _soap.SendAdminCommand(soapUrl, account);
            return GetUsers(xml, ZimbraConstants.ELEMENT_CALENDAR_RESOURCE, UserType.User);
        }

        public List<ZimbraUser> GetAllZimbraUsers(string soapUrl, string server,  string domain)
        {
            var xml = _soap.SendAdminSearch(soapUrl,server, domain);
            return GetUsers(xml, ZimbraConstants.ELEMENT_ACCOUNT, UserType.User);
        }
        /// <summary>
        /// Marked UserType.Resource, so GetUsers reads displayName as the forename and
        /// zimbraCalResOrganizer as the surname.
        /// </summary>
        public List<ZimbraUser> GetAllZimbraResources(string soapUrl, string server,  string domain)
        {
            var xml = _soap.SendAccountSearch(soapUrl,server, domain);
            return GetUsers(xml, ZimbraConstants.ELEMENT_CALENDAR_RESOURCE, UserType.Resource);
        }
        /// <summary>
        /// ImportUserName is the name part of the name attribute. MailAddress is the first
        /// zimbraMailDeliveryAddress attribute, and MailAddresses holds all of them lower-cased in
        /// a set, so addresses differing only in case are kept once. A missing attribute gives null
        /// through the string cast. A name matched by more than one attribute makes SingleOrDefault
        /// throw, and every attribute child must carry a name attribute.
        /// </summary>
        private List<ZimbraUser> GetUsers(string xml, string element ,UserType userType)
        {
            XNamespace aw = ZimbraConstants.ZIMBRA_NS_ACCOUNT;
            var doc = XDocument.Parse(xml);
            var nodes = doc.Descendants(aw + element);
            return nodes.Select(t => new ZimbraUser()
            {
                ExportUserName = t.GetStringAttribute(ZimbraConstants.ATTR_NAME),
                ImportUserName = StringUtil.GetEmailNamePart(t.GetStringAttribute(ZimbraConstants.ATTR_NAME)),
                MailAddress =
                    (string)
                        t.Descendants(aw + ZimbraConstants.ELEMENT_ATTRIBUTE).FirstOrDefault(
                            x => x.Attribute(ZimbraConstants.ATTR_NAME).Value.Equals("zimbraMailDeliveryAddress")),
                MailAddresses =new HashSet<string>( 
                    (from elements in t.Descendants(aw + ZimbraConstants.ELEMENT_ATTRIBUTE)
                        where elements.Attribute(ZimbraConstants.ATTR_NAME).Value.Equals("zimbraMailDeliveryAddress")
                        where elements != null
                        select elements.Value.ToLowerInvariant()).ToList()),
                Forename =
                    userType.Equals(UserType.User)? (string)
                        t.Descendants(aw + ZimbraConstants.ELEMENT_ATTRIBUTE).FirstOrDefault(
                            x => x.Attribute(ZimbraConstants.ATTR_NAME).Value.Equals("givenName"))
                    : (string)t.Descendants(aw + ZimbraConstants.ELEMENT_ATTRIBUTE).SingleOrDefault(
                            x => x.Attribute(ZimbraConstants.ATTR_NAME).Value.Equals("displayName")),
                    
                Surname =userType.Equals(UserType.User)? 
                        (string)t.Descendants(aw + ZimbraConstants.ELEMENT_ATTRIBUTE).SingleOrDefault(
                            x => x.Attribute(ZimbraConstants.ATTR_NAME).Value.Equals("displayName"))
                        : (string)t.Descendants(aw + ZimbraConstants.ELEMENT_ATTRIBUTE).SingleOrDefault(
                            x => x.Attribute(ZimbraConstants.ATTR_NAME).Value.Equals("zimbraCalResOrganizer")),
                Server =(string)t.Descendants(aw + ZimbraConstants.ELEMENT_ATTRIBUTE).SingleOrDefault(
                            x => x.Attribute(ZimbraConstants.ATTR_NAME).Value.Equals("zimbraMailHost")),
                Locale =(string)t.Descendants(aw + ZimbraConstants.ELEMENT_ATTRIBUTE).SingleOrDefault(
                            x => x.Attribute(ZimbraConstants.ATTR_NAME).Value.Equals("zimbraPrefLocale")),
                ObjectType = userType
               
            }).ToList();
        }

      
     
        /// <summary>
        /// Each wrapper from here on forwards its arguments unchanged to one ZimbraSoap call and
        /// returns the response text without parsing it.
        /// </summary>
        internal string GetDomainInfo(string url)
        {
            return _soap.SendDelegateListAll(url);
        }

        internal string GetFolderGrants(string url, string arg)
        {
            return _soap.SendDelegateGetById(url, arg);
        }

        internal string GetMailboxInfo(string url, string arg)
        {
            return _soap.SendDelegateByEmail(url, arg);
        }

        internal string GetFolderAcl(string url, string arg)
        {
            return _soap.SendDelegateByName(url, arg);
        }

        internal string GetFolderShares(string url, string arg) {
            return _soap.SendDelegateByTarget(url, arg);
        }

        internal string GetFolderMeta(string url, string arg)
        {
            return _soap.SendDelegateByOwner(url, arg);
        }

        internal string GetSearchResults(string url, string arg)
        {
            return _soap.SendDelegateByTag(url, arg);
        }
        internal string GetSearchFolders(string soapUrl, string messageId, string messagePart)
        {
            return _soap.SendDelegateModify(soapUrl ,messageId, messagePart);
        }
        /// <summary>
        /// ZimbraFolder.GetItems passes its paging offset as limit and the folder's item type
        /// string as messageType.
        /// </summary>
        internal string GetItemList(string soapUrl, int limit, string messageType , string searchQuery)
        {
            return _soap.SendDelegateRequestWithParams( soapUrl , limit ,messageType, searchQuery);
        }

        /// <summary>
        /// ZimbraFolder uses this only when both start and endDate are non-zero.
        /// </summary>
        internal string GetItemListRange(string soapUrl, long start, long endDate, int limit, string messageType, string searchQuery)
        {
            return _soap.SendDelegateBulkRequest(soapUrl, start, endDate, limit, messageType, searchQuery);
        }

        /// <summary>
        /// ZimbraFolder parses this response for tag elements to build its id-to-name tag map.
        /// </summary>
        internal string GetSoapResponse(string soapUrl) {
            return _soap.SendDelegateDelete(soapUrl);
        }

        internal string GetRootFolder(string soapUrl)
        {
            return _soap.SendAdminListAll(soapUrl);
        }
    }
}
