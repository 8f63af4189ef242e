/*
 * Models one folder of a Zimbra mailbox and turns its SOAP search responses into ZimbraItem
 * objects. GetItems picks a plain or date-ranged item query from the ZimbraService it is given,
 * using the folder type to choose both the item type to request and the element name to look for.
 * It then hands the XML to ParseFolderInfo, which builds one item per matching element and reports
 * through haveMore whether the server has further pages. Tag ids on items are turned into names
 * through a tag map that each folder instance loads once, on first use. The Configuration given at
 * construction supplies the server address, the default mail domain and whether categories are
 * read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Zimbra {
    public class ZimbraFolder : BasicUrlFolder{
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("ZimbraFolder");
        /// <summary>
        /// Documents parsed from service responses are searched under this namespace when looking
        /// up pagination, item, message and tag elements.
        /// </summary>
        public static XNamespace Namespace = "urn:zimbraMail";
        private string _folderId;
        private string _owner;
        private string _uuId;
        private string _basePath;
        private string _path;
        private string _encodedPath;

        private List<ZimbraAcl> _acls = new List<ZimbraAcl>();
        /// <summary>
        /// Read for the default mail domain, the SOAP server address and the category switch; it is
        /// set only in the constructor.
        /// </summary>
        private Configuration _configuration;


        public ZimbraFolder(Configuration configuration)
        {
            _configuration = configuration;
        }
        public string FolderId {
            get { return _folderId; }
            set { _folderId = value; }
        }

        public string Owner {
            get { return _owner; }
            set { _owner = value; }
        }

        public string UuId {
            get { return _uuId; }
            set { _uuId = value; }
        }

        public List<ZimbraAcl> Acls {
            get { return _acls; }
            set { _acls = value; }
        }

        public string BasePath {
            get { return _basePath; }
            set { _basePath = value; }
        }

        public string Path {
            get { return _path; }
            set { _path = value; }
        }

        public string EncodedPath {
            get { return _encodedPath; }
            set { _encodedPath = value; }
        }

        public override string ToString()
        {
            return Name + " , " + FolderType;
        }

        /// <summary>
        /// A folder with no recorded owner counts as owned by anyone. Otherwise a bare name such as
        /// user1 gets an @ sign and the configured Zimbra domain appended before a case-insensitive
        /// comparison with the owner. With no domain configured, the bare name is compared as
        /// given.
        /// </summary>
        public bool IsOwnedBy(string user) {
            if (string.IsNullOrEmpty(Owner)) {
                return true;
            }
            if (!StringUtil.IsValidEmail(user) && !string.IsNullOrEmpty(_configuration.ZimbraDomain))
            {
                user += "@" + _configuration.ZimbraDomain;
            }


            return Owner.Equals(user, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Maps a folder type to the XML element name its items appear under in search responses.
        /// Calendar, contacts, mail-like and task folders each get their own element, and every
        /// other type yields null.
        /// </summary>
        public static string GetFolderItemName(BasicFolderType folderType) {
            switch (folderType) {
                case BasicFolderType.Calendar:
                case BasicFolderType.UserCalendar:
                    return ZimbraConstants.ELEMENT_APPOINTMENT;
                case BasicFolderType.Contacts:
                case BasicFolderType.UserContacts:
                    return ZimbraConstants.ELEMENT_CONTACT;
                case BasicFolderType.Drafts:
                case BasicFolderType.Inbox:
                case BasicFolderType.Outbox:
                case BasicFolderType.Junk:
                case BasicFolderType.UserView:
                case BasicFolderType.Search:
                case BasicFolderType.Sent:
                case BasicFolderType.SyncIssues:
                case BasicFolderType.Trash:
                case BasicFolderType.Unclassified:
                    return ZimbraConstants.ELEMENT_MAIL_ITEM;
                case BasicFolderType.Tasks:
                case BasicFolderType.Task:
                    return ZimbraConstants.ELEMENT_TASK;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same grouping as GetFolderItemName but returns the item type string sent with
        /// the search request. The two must stay in step, because GetItems requests items with one
        /// and looks for them with the other.
        /// </summary>
        public static string GetFolderItemType(BasicFolderType folderType) {
            switch (folderType) {
                case BasicFolderType.Calendar:
                case BasicFolderType.UserCalendar:
                    return ZimbraConstants.ITEM_TYPE_APPOINTMENT;
                case BasicFolderType.Contacts:
                case BasicFolderType.UserContacts:
                    return ZimbraConstants.ITEM_TYPE_CONTACT;
                case BasicFolderType.Drafts:
                case BasicFolderType.Inbox:
                case BasicFolderType.Outbox:
                case BasicFolderType.Junk:
                case BasicFolderType.UserView:
                case BasicFolderType.Search:
                case BasicFolderType.Sent:
                case BasicFolderType.SyncIssues:
                case BasicFolderType.Trash:
                case BasicFolderType.Unclassified:
                    return ZimbraConstants.ITEM_TYPE_MESSAGE;

                case BasicFolderType.Tasks:
                case BasicFolderType.Task:
                    return ZimbraConstants.ITEM_TYPE_TASK;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Decides the item kind from the element name the item was found under. For a contact, the
        /// text of its single attribute child whose section is meta_header_info is compared to uid:
        /// a match marks a group, and anything else, including no such child, a plain contact. Each
        /// attribute child must carry a section attribute, and more than one matching child makes
        /// SingleOrDefault throw.
        /// </summary>
        public MessageType GetMessageType(XElement element, string messageType) {
            if (messageType.Equals(ZimbraConstants.ELEMENT_APPOINTMENT)) {
                return MessageType.Appointment;
            }
            if (messageType.Equals(ZimbraConstants.ELEMENT_TASK))
            {
                return MessageType.Task;
            }
            if (messageType.Equals(ZimbraConstants.ELEMENT_MAIL_ITEM)) {
                return MessageType.Mail;
            }

            if (messageType.Equals(ZimbraConstants.ELEMENT_CONTACT)) {
                string uid = (string) element.Elements(ZimbraConstants.ELEMENT_ATTRIBUTE).SingleOrDefault(
                    x => x.Attribute("section").Value.Equals("meta_header_info"));

                if (!string.IsNullOrEmpty(uid) && uid.Equals("uid")) {
                    return MessageType.Group;
                }
                else {
                    return MessageType.Contact;
                }

            }
            return MessageType.Other;
        }

  
        /// <summary>
        /// haveMore is written only when the response has a pagination element, and is true when
        /// that element's more attribute is 1. Without a pagination element the flag keeps the
        /// caller's value and an empty list comes back, even if item elements are present.
        /// </summary>
        public List<ZimbraItem> ParseFolderInfo(ZimbraService service ,string xml,string elementName, ref bool haveMore) {
            var doc = XDocument.Parse(xml);
            var pagination = doc.Descendants(Namespace + ZimbraConstants.ELEMENT_PAGINATION).FirstOrDefault();
            if (pagination != null)
            {
                haveMore = pagination.GetStringAttribute(ZimbraConstants.ATTR_MORE).Equals("1");
                return doc.Descendants(Namespace + elementName).Select(t => ParseItem(service ,t.RemoveNs(), elementName)).ToList();
            }
            return new  List<ZimbraItem>();
        }

        /// <summary>
        /// Parses a single-item response: the first child of the first message element becomes the
        /// item, and its local name chooses how the item is read. Any failure, including a missing
        /// message, is logged and returns null rather than being thrown.
        /// </summary>
        public ZimbraItem ParseItem(ZimbraService service, string xml)
        {
            try {
                var doc = XDocument.Parse(xml);

                var element = doc.Descendants(Namespace + ZimbraConstants.ELEMENT_MESSAGE).Elements().FirstOrDefault();

                if (element == null)
                {
                    throw new ZimbraExporterException("Message Not Found");
                }
                return ParseItem(service, element.RemoveNs(), element.RemoveNs().Name.LocalName);

            }
            catch (Exception exc) {
                Logger.Error(exc, "Exception in {0}", nameof(ParseItem), exc.Message);
               
            }
            return null;
        }

        /// <summary>
        /// Uid comes from the nested metadata text for mail items and from the message id attribute
        /// for other kinds. Read, flagged and high-priority are substring tests on the flags
        /// attribute. Date adds the date attribute, read as milliseconds, to the epoch, so 1000
        /// gives one second after it; a date that is not a whole number throws.
        /// </summary>
        private ZimbraItem ParseItem(ZimbraService service, XElement element, string rootElement)
        {
            long size;
            // Size falls back to the UTF-8 byte count of the element's XML text when the size
            // attribute does not parse, so an element serialised as <m/> counts as 4 bytes. Tags
            // are looked up only when categories are enabled in the configuration; otherwise they
            // stay null.
            return new ZimbraItem() {
                Id = element.GetStringAttribute(ZimbraConstants.ATTR_ID),
                Uid = rootElement.Equals(ZimbraConstants.ELEMENT_MAIL_ITEM) ? ParseMessageId(element) : element.GetStringAttribute(ZimbraConstants.ATTR_MSG_ID),
                IsRead = !element.GetStringAttribute(ZimbraConstants.ATTR_FLAGS).Contains(ZimbraConstants.FLAG_UNREAD),
                IsFlagged = element.GetStringAttribute(ZimbraConstants.ATTR_FLAGS).Contains(ZimbraConstants.FLAG_FLAGED),
                IsHighPriority = element.GetStringAttribute(ZimbraConstants.ATTR_FLAGS).Contains(ZimbraConstants.FLAG_PRIORITY),
                Subject = element.Element(ZimbraConstants.ELEMENT_SUBJECT)!=null ? element.Element(ZimbraConstants.ELEMENT_SUBJECT).Value:null,
                Date = DateTimeUtility.EpochTime.AddMilliseconds(long.Parse(element.GetStringAttribute(ZimbraConstants.ATTR_DATE))),
                MessageType = GetMessageType(element, rootElement),
                Content = element.ToString(),
                Tags = _configuration.ZimbraCategories ? GetCategories(service, element.GetStringAttribute(ZimbraConstants.ATTR_TAGS)) : null,
                Size = long.TryParse(element.GetStringAttribute(ZimbraConstants.ATTR_SIZE), out size) ? size : Encoding.UTF8.GetByteCount(element.ToString()),
                ParentId = element.GetStringAttribute(ZimbraConstants.ATTR_PARENT_ID)
            };
        }

        /// <summary>
        /// Returns the text of the first metadata descendant, or null when the element has none.
        /// </summary>
        private static string ParseMessageId(XElement element)
        {
            var metadata = element.Descendants(ZimbraConstants.ELEMENT_METADATA).FirstOrDefault();

            if (metadata != null)
            {
                return metadata.Value;
            }
            return null;
        }

        /// <summary>
        /// Tag id to name map, held per folder instance and filled once on first need; it is never
        /// refreshed and the check-then-fill is not synchronised between threads.
        /// </summary>
        private Dictionary<string,string> _smartFolders;

        /// <summary>
        /// Turns a comma-separated list of tag ids into tag names. Ids missing from the map are
        /// dropped, so tags 3,7 with only 3 known give a single name. An empty or null tag string
        /// returns null rather than an empty list.
        /// </summary>
        private List<string> GetCategories(ZimbraService service, string tags) {
            if (string.IsNullOrEmpty(tags)) {
                return null;
            }
            if (_smartFolders == null)
            {
                // The map is assigned before the fetch, so if the request or parsing throws, later
                // calls see an empty or partly filled map and do not load it again.
                _smartFolders = new Dictionary<string, string>();
                var xml = service.GetSoapResponse(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress));
             
                var doc = XDocument.Parse(xml);
                var t = doc.Descendants(Namespace + ZimbraConstants.ELEMENT_TAG);
                foreach (var element in t)
                {
                    
                    // A tag id that appears twice in the response makes Dictionary.Add throw.
                    _smartFolders.Add(element.GetStringAttribute(ZimbraConstants.ATTR_ID), element.GetStringAttribute(ZimbraConstants.ATTR_NAME));
                }
            }
            var tagList = tags.Split(',');
            var categories = new List<string>();
            foreach (var tag in tagList) {
                if (_smartFolders.ContainsKey(tag))
                {
                    categories.Add(_smartFolders[tag]);
                }
            }

            return categories;

        }

        /// <summary>
        /// Fetches one page of this folder's items. A date range is applied only when both start
        /// and endDate are non-zero; a zero in either gives the unranged query. Any failure is
        /// logged as a warning and rethrown as ZimbraExporterException, whose message carries the
        /// original message text without the original exception attached.
        /// </summary>
        internal IEnumerable<ZimbraItem> GetItems(ZimbraService service ,int offset, long start, long endDate, string searchQuery, ref bool haveMore)
        {
            try
            {

                Logger.Debug("Get Folder Items for {0}", Name);
                string xml;
                if (start != 0 && endDate != 0)
                {
                    xml = service.GetItemListRange(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), start, endDate, offset,
                        GetFolderItemType(FolderType), searchQuery);
                }
                else
                {
                    xml = service.GetItemList(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), offset, GetFolderItemType(FolderType), searchQuery);
                }
                return ParseFolderInfo(service ,xml, GetFolderItemName(FolderType), ref haveMore);
                
            }
            catch (Exception exc)
            {
                var msg = "Could not retrieve folder contents from " + exc.Message;
                Logger.Warn(exc, msg);
                throw new ZimbraExporterException(msg);
              
            }

            
        }


      
     
    }
}
