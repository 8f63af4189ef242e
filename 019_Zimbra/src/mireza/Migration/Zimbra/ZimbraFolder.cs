/*
 * Represents one Zimbra folder and turns its search results into ZimbraItem objects. GetItems
 * sends a search for the folder's item type. ParseFolderInfo then reads the SOAP response, reports
 * whether more pages exist and maps each matching element through ParseDescendants. The two static
 * switch methods translate a folder type into the search type to request and into the element name
 * to read back. Tag names are resolved through a static id-to-name map, filled on first use and
 * shared by every instance. IsOwnedBy compares the folder owner with a user name, first completing
 * a bare name with the configured domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using mireza.Common;
using mireza.Common.DateTimeUtility;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Zimbra
{
    public class ZimbraFolder : BasicUrlFolder
    {
        private static readonly Logger Logger = LogManager.GetLogger("mireza.Migration.Zimbra.ZimbraFolder");

        public static XNamespace ZimbraNamespace = "urn:zimbraMail";

        private string folderId;
        private string folderOwner;
        /// <summary>
        /// Starts as an empty list, so callers can add entries without a null check.
        /// </summary>
        private List<ZimbraAcl> acls = new List<ZimbraAcl>();
        private string basePath;
        private string path;
        private string encodedPath;
        private readonly Configuration configuration;

        public ZimbraFolder(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public string FolderId
        {
            get => folderId;
            set => folderId = value;
        }

        public string Owner
        {
            get => folderOwner;
            set => folderOwner = value;
        }

        public List<ZimbraAcl> Acls
        {
            get => acls;
            set => acls = value;
        }

        public string BasePath
        {
            get => basePath;
            set => basePath = value;
        }

        public string Path
        {
            get => path;
            set => path = value;
        }

        public string EncodedPath
        {
            get => encodedPath;
            set => encodedPath = value;
        }

        public override string ToString() => Name + "-" + FolderType;

        public bool IsOwnedBy(string user)
        {
            if (string.IsNullOrEmpty(Owner))
            {
                return true;
            }
            if (!StringUtil.IsValidEmail(user) && !string.IsNullOrEmpty(configuration.ZimbraDomain))
            {
                user = $"{user}@{configuration.ZimbraDomain}";
            }
            return Owner.Equals(user, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the response element name that pairs with GetFolderItemType's search type for
        /// the same folder type; unlisted types give null.
        /// </summary>
        public static string GetFolderItemName(BasicFolderType folderType)
        {
            switch (folderType)
            {
                case BasicFolderType.Calendar:
                case BasicFolderType.Tasks:
                    return "appt";
                case BasicFolderType.ContactFolder:
                case BasicFolderType.Chats:
                    return "c";
                case BasicFolderType.Inbox:
                case BasicFolderType.TrashBin:
                case BasicFolderType.Drafts:
                case BasicFolderType.Sent:
                case BasicFolderType.Other:
                case BasicFolderType.MailAgentRoot:
                case BasicFolderType.Personal:
                case BasicFolderType.OutBox:
                case BasicFolderType.Archives:
                case BasicFolderType.Subscriptions:
                    return "m";
                case BasicFolderType.SubFolder:
                case BasicFolderType.RootFolder:
                    return "folder";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same grouping as GetFolderItemName and gives the search type sent in the
        /// request; unlisted types give null.
        /// </summary>
        public static string GetFolderItemType(BasicFolderType folderType)
        {
            switch (folderType)
            {
                case BasicFolderType.Calendar:
                case BasicFolderType.Tasks:
                    return "appointment";
                case BasicFolderType.ContactFolder:
                case BasicFolderType.Chats:
                    return "conversation";
                case BasicFolderType.Inbox:
                case BasicFolderType.TrashBin:
                case BasicFolderType.Drafts:
                case BasicFolderType.Sent:
                case BasicFolderType.Other:
                case BasicFolderType.MailAgentRoot:
                case BasicFolderType.Personal:
                case BasicFolderType.OutBox:
                case BasicFolderType.Archives:
                case BasicFolderType.Subscriptions:
                    return "message";
                case BasicFolderType.SubFolder:
                case BasicFolderType.RootFolder:
                    return "folder";
                default:
                    return null;
            }
        }

        public MessageType GetMessageType(XElement element, string messageType)
        {
            if (messageType.Equals("appt"))
            {
                return MessageType.Calendar;
            }
            if (messageType.Equals("folder"))
            {
                return MessageType.Folder;
            }
            if (messageType.Equals("m"))
            {
                return MessageType.Email;
            }
            // For conversations, this reads the child a element whose type is text/calendar; if
            // its text is invite, the item is a meeting request. SingleOrDefault throws when more
            // than one such child exists.
            if (messageType.Equals("c"))
            {
                var contentType = (string)element.Elements("a")
                    .SingleOrDefault(i => i.Attribute("type").Value.Equals("text/calendar"));
                if (!string.IsNullOrEmpty(contentType) && contentType.Equals("invite"))
                {
                    return MessageType.MeetingRequest;
                }
                return MessageType.Conversation;
            }
            else
            {
                return MessageType.OtherItem;
            }
        }

        /// <summary>
        /// haveMore is written only when a SearchResponse element is present; otherwise it keeps
        /// the caller's value and an empty list is returned.
        /// </summary>
        public List<ZimbraItem> ParseFolderInfo(ZimbraService service, string xml, string elementName, ref bool haveMore)
        {
            // parse the SOAPResponse that is returned as the result
            var document = XDocument.Parse(xml);

            XElement searchNode = document.Descendants(ZimbraNamespace + "SearchResponse").FirstOrDefault();
            if (searchNode != null)
            {
                haveMore = searchNode.GetStringAttribute("more").Equals("true");

                // Each matching element is stripped of its namespace before it is parsed.
                return document.Descendants(ZimbraNamespace + elementName)
                    .Select(element =>
                        ParseDescendants(service, element.RemoveNs(), elementName)).ToList();
            }

            return new List<ZimbraItem>();
        }

        /// <summary>
        /// Flags come from the f attribute: u marks unread, f marks flagged and ! marks high
        /// priority. The d attribute gives milliseconds, which are added to EpochTime. Size uses
        /// the s attribute when it parses as a long, so s="2048" gives 2048; otherwise it uses the
        /// UTF-8 byte count of the element's XML. Tags are resolved only when ZimbraCategories is
        /// on; otherwise they stay null.
        /// </summary>
        private ZimbraItem ParseDescendants(ZimbraService service, XElement element, string elementName)
        {
            return new ZimbraItem()
            {
                Id = element.GetStringAttribute("id"),
                Uid = elementName.Equals("m")
                        ? ParseMessageId(element)
                        : element.GetStringAttribute("uid"),
                IsRead = !element.GetStringAttribute("f").Contains("u"),
                IsFlagged = element.GetStringAttribute("f").Contains("f"),
                IsHighPriority = element.GetStringAttribute("f").Contains("!"),
                Subject = element.Element("su") != null
                        ? element.Element("su").Value
                        : null,
                Date = EpochTime.AddMilliseconds(long.Parse(element.GetStringAttribute("d"))),
                MessageType = GetMessageType(element, elementName),
                Content = element.ToString(),
                Tags = configuration.ZimbraCategories
                        ? ParseTags(service, element.GetStringAttribute("t"))
                        : null,
                Size = long.TryParse(element.GetStringAttribute("s"), out long s) ? s : Encoding.UTF8.GetByteCount(element.ToString()),
            };
        }

        /// <summary>
        /// Returns the text of the first mid descendant, or null when there is none.
        /// </summary>
        private static string ParseMessageId(XElement element)
        {
            var messageIdElement = element.Descendants("mid").FirstOrDefault();
            if (messageIdElement != null)
            {
                return messageIdElement.Value;
            }
            return null;
        }

        /// <summary>
        /// Maps tag ids to tag names; it is shared across instances and loaded once from
        /// GetAdminInfo.
        /// </summary>
        private static Dictionary<string, string> tags;

        /// <summary>
        /// An empty or missing tag string gives null rather than an empty list. The string is split
        /// on commas and ids missing from the map are dropped, so "3,7" with only 3 known yields
        /// one name. A duplicate tag id in the admin response makes Dictionary.Add throw.
        /// </summary>
        private List<string> ParseTags(ZimbraService service, string tagStr)
        {
            if (string.IsNullOrEmpty(tagStr))
            {
                return null;
            }

            if (tags is null)
            {
                tags = new Dictionary<string, string>();
                var tagsDoc = XDocument.Parse(service.GetAdminInfo(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress)));

                foreach (var tagElem in tagsDoc.Descendants(ZimbraNamespace + "tag"))
                {
                    tags.Add(tagElem.GetStringAttribute("id"), tagElem.GetStringAttribute("name"));
                }
            }

            var tagIds = tagStr.Split(',');
            var siguatureTags = new List<string>();
            foreach (var id in tagIds)
            {
                if (tags.ContainsKey(id))
                {
                    siguatureTags.Add(tags[id]);
                }
            }

            return siguatureTags;
        }

        /// <summary>
        /// The SearchItems branch runs only when both authId and sessionId are non-zero; otherwise
        /// CreateAccount is called with the same start index, search type and query. Any failure,
        /// including XML parsing, is logged and rethrown as ZimbraExporterException, which carries
        /// only the message.
        /// </summary>
        internal IEnumerable<ZimbraItem> GetItems(ZimbraService service, int start, long authId, long sessionId,
                                                  string query, ref bool moreSoItems)
        {
            try
            {
                Logger.Debug("Fetching items from folder: " + Name);
                string xml;
                if (authId != 0 && sessionId != 0)
                {
                    xml = service.SearchItems(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress),
                        authId, sessionId, start, GetFolderItemType(FolderType), query);
                }
                else
                {
                    xml = service.CreateAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), start,
                        GetFolderItemType(FolderType), query);
                }

                return ParseFolderInfo(service, xml, GetFolderItemName(FolderType), ref moreSoItems);
            }
            catch (Exception e)
            {
                var msg = $"Error while fetching items from folder: {e.Message}";
                Logger.Warn(e, msg);
                throw new ZimbraExporterException(msg);
            }
        }
    }
}
