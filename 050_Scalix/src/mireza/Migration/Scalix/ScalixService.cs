/*
 * Talks to the Scalix server's XML API to list users. Each request is built from a template that
 * holds credentials and server elements, posted with WebRequestHelper, and checked by
 * ProcessReply, which throws on an error reply. GetAllScalixUsers splits the listing into one
 * last-name query per letter from a to z. GetScalixUsers collects record ids from a filtered list
 * and fetches each user on its own, dropping any that fail. GetBasicUser turns a user reply into a
 * BasicUser carrying names, mail address and export and import names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Scalix
{
    public class ScalixService
    {
        private WebRequestHelper _scalixHelper = null;
        private Configuration _configuration = null;
        /// <summary>
        /// A random value for each instance; it fills the user= slot ({0}) of every request URL.
        /// </summary>
        private String _apiUserName = Guid.NewGuid().ToString();
        /// <summary>
        /// Placeholders: {0} is the per-instance id, {1} the configured Scalix user name, {2} the
        /// XML-escaped password, {3} the server elements and {4} the filter elements.
        /// </summary>
        private String _rootNodeRequest = "<request method=\"GET\" url=\"/api/scalix;user={0}:{1};no-auth;srvo=acc\"" +
            " version=\"1.0\"> <credentials> <cred type=\"message-auth\"> <password>{2}</password>" +
            "</cred></credentials>{3}{4}</request>";
        /// <summary>
        /// Same envelope, except that the content after the credentials goes inside a record
        /// element and only {0} to {3} are placeholders.
        /// </summary>
        private String _rootNodeRequestRecord = "<request method=\"GET\" url=\"/api/scalix;user={0}:{1};no-auth;srvo=acc\"" +
            " version=\"1.0\"> <credentials> <cred type=\"message-auth\"> <password>{2}</password>" +
            "</cred></credentials><record>{3}</record></request>";
        public ScalixService(Configuration configuration)
        {
            _configuration = configuration;
            _scalixHelper = new WebRequestHelper(_configuration);
        }
        /// <summary>
        /// Runs 26 queries, with last-name filters "a*" to "z*" and no mail filter. The results are
        /// appended and then sorted with BasicUser's default ordering; users returned by more than
        /// one query are not removed here.
        /// </summary>
        public List<BasicUser> GetAllScalixUsers()
        {
            string chars = "abcdefghijklmnopqrstuvwxyz";
            List<BasicUser> users = new List<BasicUser>();
            foreach (char ch in chars.ToCharArray())
            {
                users.AddRange(GetScalixUsers(ch + "*", null));
            }
            users.Sort();
            return users;
        }
        /// <summary>
        /// Builds and posts one list request, then fetches each returned record id as a separate
        /// user request. Users that fail to load or come back null are left out, so the list can be
        /// shorter than the number of ids.
        /// </summary>
        public List<BasicUser> GetScalixUsers(String surNameFilter, String mailFilter)
        {
            List<BasicUser> users = new List<BasicUser>();
            StringBuilder serverNode = new StringBuilder();
            // Split does not trim, so "s1,s2" gives <server>s1</server><server>s2</server>, while
            // "s1, s2" keeps the leading space in the second server name.
            foreach (String server in _configuration.ScalixServerNames.Split(','))
            {
                serverNode.Append("<server>");
                serverNode.Append(System.Security.SecurityElement.Escape(server));
                serverNode.Append("</server>");
            }

            StringBuilder userNode = new StringBuilder();
            // Both filters are optional; when both are empty, the request carries no filter
            // elements.
            if (!String.IsNullOrEmpty(surNameFilter))
            {
                userNode.Append(String.Format("<lastname>{0}</lastname>", surNameFilter));
            }
            if (!String.IsNullOrEmpty(mailFilter))
            {
                userNode.Append(String.Format("<email>{0}</email>", mailFilter));
            }
            String request = String.Format(_rootNodeRequest,
                                  _apiUserName,
                                  _configuration.ScalixUsername,
                                  System.Security.SecurityElement.Escape(_configuration.ScalixPassword),
                                  serverNode.ToString(),
                                  userNode.ToString());
            String replyMessage = _scalixHelper.MakePostRequestXml(GetScixConnection("/api/scalix/user/list/filter"), request, true, 0);
            // An error reply throws here and ends the whole call, unlike failures of the
            // single-user fetches below.
            ProcessReply(replyMessage);
            List<string> recipients = GetRecipients(replyMessage);
            foreach (String recipient in recipients)
            {
                BasicUser user = null;
                try
                {
                    // Any exception from a single-user fetch is swallowed, and that user is
                    // skipped.
                    user = GetScalixUser(recipient);
                }
                catch (Exception)
                {
                }
                if (user != null)
                {
                    users.Add(user);
                }
            }
            return users;
        }

        private String GetScixConnection(String remainder)
        {
            StringBuilder request = new StringBuilder();
            request.Append(_configuration.ScalixConnectionProtocol == ConnectionProtocol.HTTP ?
                "http" : "https");
            request.Append("://");
            request.Append(_configuration.ScalixServerAddress);
            request.Append(':');
            request.Append(_configuration.ScalixServerPort.ToString());
            request.Append(remainder);
            return request.ToString();
        }
        /// <summary>
        /// Posts a record request to the user/get endpoint, checks the reply for errors and
        /// converts it into a BasicUser. An error reply throws here.
        /// </summary>
        private BasicUser GetScalixUser(String emailAddress)
        {
            StringBuilder serverNode = new StringBuilder();
            foreach (String server in _configuration.ScalixServerNames.Split(','))
            {
                serverNode.Append("<server>");
                serverNode.Append(System.Security.SecurityElement.Escape(server));
                serverNode.Append("</server>");
            }
            String request = String.Format(_rootNodeRequestRecord,
                                  _apiUserName,
                                  _configuration.ScalixUsername,
                                  System.Security.SecurityElement.Escape(_configuration.ScalixPassword),
                                  serverNode.ToString(),
                                  emailAddress);
            String reply = _scalixHelper.MakePostRequestXml(GetScixConnection("/api/scalix/user/get/"), request, true, 0);
            ProcessReply(reply);
            return GetBasicUser(reply);
        }
        /// <summary>
        /// Scans every element of the reply. An identity element marks the reply as a real user,
        /// and element elements are read by their type attribute: firstName, lastName and the first
        /// email. The method returns null when identity is absent, when no address was set, or on
        /// any exception.
        /// </summary>
        private BasicUser GetBasicUser(String response)
        {
            try
            {
                bool isValidUser = false;
                XmlReader reader = StringUtil.GetReader(response);
                reader.MoveToContent();
                BasicUser basicUser = new BasicUser();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("identity"))
                        {
                            isValidUser = true;
                        }
                        else if (reader.Name.Equals("element"))
                        {
                            string element = reader.GetAttribute("type");
                            if (element.Equals("firstName"))
                            {
                                basicUser.Forename = reader.GetAttribute("value");
                            }
                            else if (element.Equals("lastName"))
                            {
                                basicUser.Surname = reader.GetAttribute("value");
                            }
                            else if (element.Equals("email") && (String.IsNullOrEmpty(basicUser.MailAddress)))
                            {
                                // Only the first email element is used, because later ones see
                                // MailAddress already filled, including when it was filled with
                                // "unknown".
                                basicUser.MailAddress = StringUtil.ExtractEmailAddress(reader.GetAttribute("value"), true);
                                if (String.IsNullOrEmpty(basicUser.MailAddress))
                                {
                                    // With no usable address, all three names become "unknown".
                                    // MailAddress is then non-empty, so a reply that has an
                                    // identity element is still returned.
                                    basicUser.ExportUserName = "unknown";
                                    basicUser.ImportUserName = "unknown";
                                    basicUser.MailAddress = "unknown";
                                }
                                else
                                {
                                    // The export name is the whole address and the import name is
                                    // the text before '@', so an address like jo@x yields the
                                    // import name jo.
                                    basicUser.ExportUserName = basicUser.MailAddress;
                                    basicUser.ImportUserName = basicUser.MailAddress.Substring(0,
                                         basicUser.MailAddress.IndexOf('@'));
                                }
                            }
                        }
                    }
                }
                if (!isValidUser || String.IsNullOrEmpty(basicUser.MailAddress))
                {
                    return null;
                }
                return basicUser;
            }
            catch (Exception)
            {
                // Any parsing or reading error is reported as no user rather than thrown.
                return null;
            }
        }
        /// <summary>
        /// Collects the record-id attribute of each reply element in document order. Returns null
        /// when the response has no replies element at all, and an empty list when that element
        /// holds no reply elements.
        /// </summary>
        private List<String> GetRecipients(String response)
        {
            List<String> recipients = new List<string>();

            bool hasReplies = false;
            XmlReader reader = StringUtil.GetReader(response);
            reader.MoveToContent();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("replies"))
                    {
                        hasReplies = true;
                    }
                    else if (reader.Name.Equals("reply"))
                    {
                        recipients.Add(reader.GetAttribute("record-id"));
                    }
                }
            }
            if (!hasReplies)
            {
                return null;
            }
            return recipients;
        }
        /// <summary>
        /// Scans the reply until the first results element, and then returns without looking
        /// further. An error element turns on failure reporting. Error details are taken from
        /// error-code and error-message, and a reply with neither results nor error passes
        /// silently.
        /// </summary>
        private void ProcessReply(String response)
        {
            String errorCode = String.Empty;
            String errorMessage = String.Empty;
            StringBuilder builder = new StringBuilder();
            bool hasError = false;
            XmlReader reader = StringUtil.GetReader(response);
            reader.MoveToContent();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("results"))
                    {
                        return;
                    }
                    else if (reader.Name.Equals("error"))
                    {
                        hasError = true;
                    }
                    else if (reader.Name.Equals("error-code"))
                    {
                        errorCode = reader.ReadElementContentAsString();
                    }
                    else if (reader.Name.Equals("error-message"))
                    {
                        errorMessage = reader.ReadElementContentAsString();
                    }
                }
            }
            // The message is the code and the text joined by "--"; for example, code 42 with
            // message denied gives "42--denied". It then goes through ScalixExporterException's
            // message builder.
            if (hasError)
            {
                builder.Append(errorCode);
                builder.Append("--");
                builder.Append(errorMessage);
                throw new ScalixExporterException(builder.ToString());
            }
        }
        /// <summary>
        /// Builds "migrator_" + username + "@" + exportName; for example, ann and dom give
        /// migrator_ann@dom.
        /// </summary>
        public static String GetApiUsername(String username, String exportName)
        {
            return "migrator_" + username + "@" + exportName;
        }
    }
}
