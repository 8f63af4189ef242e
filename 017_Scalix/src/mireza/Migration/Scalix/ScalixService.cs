/*
 * Lists users through SOAP QueryUsers requests posted to the server's "/manage-service" path.
 * GetAllScalixUsers issues one name-filtered query per letter A to Z and sorts the combined list.
 * GetScalixUsers builds the container list and filters, posts the request, throws on a SOAP fault,
 * and then sends a second request for each returned handle to read that user's names and address.
 * Both request templates share one request id per instance and XML-escaped credentials. The
 * responses are read with forward-only XmlReaders.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Scalix
{
    public class ScalixService
    {
        /// <summary>
        /// Created once in the constructor from the same configuration, and used for every POST
        /// this instance makes.
        /// </summary>
        private WebRequestHelper _webRequestHelper;
        private Configuration _configuration;

        /// <summary>
        /// '{0}' = request id,
        /// '{1}' = ScalixUsername,
        /// '{2}' = ScalixPassword,
        /// '{3}' = container names,
        /// '{4}' = filter
        /// </summary>
        private String requestLoadAllUsers = String.Concat(new[]
            {
                "<?xml version=\"1.0\"?>" +
                "<SOAP-ENV:Envelope ",
                "   xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"",
                "   xmlns:insoap=\"http://schemas.scalix.com/schema/insoap\"",
                "   xmlns:soap=\"{0}\">",
                "   <SOAP-ENV:Header>",
                "      <soap:Session>",
                "         <insoap:login>{1}</insoap:login>",
                "         <insoap:password>{2}</insoap:password>",
                "      </soap:Session>",
                "   </SOAP-ENV:Header>",
                "   <SOAP-ENV:Body>",
                "      <soap:Request>",
                "         <soap:QueryUsers>",
                "            <soap:ContainerList>",
                "                {3}",
                "            </soap:ContainerList>",
                "            <soap:Contact>",
                "               <soap:Addrs>",
                "                  <soap:Addr>",
                "                     <soap:Email previousSize=\"32\"/>",
                "                  </soap:Addr>",
                "               </soap:Addrs>",
                "               <soap:Affiliation/>",
                "               <soap:Assistant/>",
                "               <soap:Note/>",
                "               <soap:Name>",
                "                  <soap:ImapName/>",
                "               </soap:Name>",
                "            </soap:Contact>",
                "            <soap:Sanitize caseSensitive=\"false\">",
                "               <soap:Contact>",
                "                  {4}",
                "               </soap:Contact>",
                "               <soap:Note/>",
                "            </soap:Sanitize>",
                "         </soap:QueryUsers>",
                "      </soap:Request>",
                "   </SOAP-ENV:Body>",
                "</SOAP-ENV:Envelope>"
            });

        /// <summary>
        /// '{0}' = request id, '{1}' = ScalixUsername, '{2}' = ScalixPassword, '{3}' = container names, '{4}' = user
        /// </summary>
        private String requestListUserEmailAddrs = String.Concat(new[]
            {
                "<?xml version=\"1.0\"?>",
                "<SOAP-ENV:Envelope ",
                "   xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"",
                "   xmlns:insoap=\"http://schemas.scalix.com/schema/insoap\"",
                "   xmlns:soap=\"{0}\">",
                "   <SOAP-ENV:Header>",
                "      <soap:Session>",
                "         <insoap:login>{1}</insoap:login>",
                "         <insoap:password>{2}</insoap:password>",
                "      </soap:Session>",
                "   </SOAP-ENV:Header>",
                "   <SOAP-ENV:Body>",
                "      <soap:Request>",
                "         <soap:QueryUsers>",
                "            <soap:ContainerList>",
                "                {3}",
                "            </soap:ContainerList>",
                "            <soap:Contact>",
                "               <soap:Addrs>",
                "                  <soap:Addr>",
                "                     <soap:Email previousSize=\"32\"/>",
                "                  </soap:Addr>",
                "               </soap:Addrs>",
                "               <soap:Affiliation/>",
                "               <soap:Assistant/>",
                "               <soap:Note/>",
                "               <soap:Name>",
                "                  <soap:ImapName/>",
                "               </soap:Name>",
                "            </soap:Contact>",
                "            <soap:Sanitize caseSensitive=\"false\">",
                "               <soap:Contact>",
                "                  <soap:Name>",
                "                     <soap:ImapName>{4}</soap:ImapName>",
                "                  </soap:Name>",
                "               </soap:Contact>",
                "               <soap:Note/>",
                "            </soap:Sanitize>",
                "         </soap:QueryUsers>",
                "      </soap:Request>",
                "   </SOAP-ENV:Body>",
                "</SOAP-ENV:Envelope>"
            });

        /// <summary>
        /// One GUID per instance. It fills the {0} slot of both templates, which is the namespace
        /// bound to the soap prefix in each request.
        /// </summary>
        private String _requestId = Guid.NewGuid().ToString();

        public ScalixService(Configuration configuration)
        {
            _configuration = configuration;
            _webRequestHelper = new WebRequestHelper(_configuration);
        }

        public List<BasicUser> GetAllScalixUsers()
        {
            // Each letter becomes a prefix pattern such as "A%". Names that start with digits or
            // other characters are not requested, and a user returned by more than one query is
            // added more than once.
            String filterText = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            List<BasicUser> usersTotal = new List<BasicUser>();

            foreach (char filter in filterText.ToCharArray())
            {
                usersTotal.AddRange(GetScalixUsers(filter + "%", null));
            }
            // The sort uses BasicUser's default ordering.
            usersTotal.Sort();
            return usersTotal;
        }

        /// <summary>
        /// Get all Scalix Users, whitch matchs the filter.
        /// </summary>
        /// <param name="surNameFilter"></param>
        /// <param name="mailFilter"></param>
        /// <returns></returns>
        public List<BasicUser> GetScalixUsers(String surNameFilter, String mailFilter)
        {
            List<BasicUser> users = new List<BasicUser>();

            // create a list of servernames for SOAP request
            StringBuilder namenLines = new StringBuilder();
            // Server names are split on commas without trimming, so "s1, s2" yields " s2" with a
            // leading space inside its ContainerName element.
            foreach (String currentServerName in _configuration.ScalixServerNames.Split(','))
            {
                namenLines.Append("<soap:ContainerName>");
                namenLines.Append(currentServerName);
                namenLines.Append("</soap:ContainerName>");
            }

            // create a filter list
            StringBuilder queryParameterBuilder = new StringBuilder();
            // Both filters are optional. The surname filter goes into an ImapName element and the
            // mail filter into an Email element. When both are empty, the Sanitize contact block
            // is empty.
            if (!String.IsNullOrEmpty(surNameFilter))
            {
                queryParameterBuilder.Append(String.Format(@"<soap:ImapName>{0}</soap:ImapName>", surNameFilter));
            }
            if (!String.IsNullOrEmpty(mailFilter))
            {
                queryParameterBuilder.Append(String.Format(@"<soap:Email>{0}</soap:Email>", mailFilter));
            }

            // SecurityElement.Escape turns characters such as & and < in the credentials into XML
            // entities, so they cannot break the envelope.
            String request = String.Format(requestLoadAllUsers, _requestId,
                                            SecurityElement.Escape(_configuration.ScalixUsername),
                                            SecurityElement.Escape(_configuration.ScalixPassword),
                                            namenLines.ToString(),
                                            queryParameterBuilder.ToString());

            // GetLinkRequestUri supplies the scheme, host, port and the "/manage-service" path.
            String response = _webRequestHelper.MakePostRequestXml(GetLinkRequestUri("/manage-service"), request, true, 0);
            // A SOAP fault throws ScalixExporterException here. It is not caught in this method,
            // so it reaches the caller of GetScalixUsers or GetAllScalixUsers.
            CheckForExceptionResponse(response);

            // A null list, meaning no soap:Users element was seen, is treated the same as an empty
            // list.
            foreach (String singleUser in GetUsersFromResponse(response) ?? new List<String>())
            {
                BasicUser user = null;
                // Each handle is fetched by its own request. Any exception from one lookup is
                // discarded and that user is skipped, so the remaining handles are still
                // processed.
                try
                {
                    user = GetSingleScalixUser(singleUser);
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

        /// <summary>
        /// Builds the request uri of the management service.
        /// </summary>
        /// <returns></returns>
        private String GetLinkRequestUri(String additionalInformation)
        {
            StringBuilder uriBuilder = new StringBuilder();
            uriBuilder.Append(_configuration.ScalixConnectionProtocol == ConnectionProtocol.HTTP
                                  ? "http:"
                                  : "https:");
            uriBuilder.Append("//");
            uriBuilder.Append(_configuration.ScalixServerAddress);
            uriBuilder.Append(':');
            uriBuilder.Append(_configuration.ScalixServerPort);
            uriBuilder.Append(additionalInformation);
            return uriBuilder.ToString();
        }

        /// <summary>
        /// Returns the Scalix User.
        /// </summary>
        /// <param name="user"></param>
        private BasicUser GetSingleScalixUser(String user)
        {
            // create a list of servernames for SOAP request
            StringBuilder namenLines = new StringBuilder();
            // Rebuilds the same container list as GetScalixUsers for the per-user request.
            foreach (String currentServerName in _configuration.ScalixServerNames.Split(','))
            {
                namenLines.Append("<soap:ContainerName>");
                namenLines.Append(currentServerName);
                namenLines.Append("</soap:ContainerName>");
            }

            // The handle goes into the ImapName element of the second template, which narrows the
            // query to that user.
            String request = String.Format(requestListUserEmailAddrs, _requestId, SecurityElement.Escape(_configuration.ScalixUsername),
                                            SecurityElement.Escape(_configuration.ScalixPassword), namenLines.ToString(), user);
            String response = _webRequestHelper.MakePostRequestXml(GetLinkRequestUri("/manage-service"), request, true, 0);
            CheckForExceptionResponse(response);
            return GetScalixUser(response);
        }

        /// <summary>
        /// Walks every element of the response. A "user" name gives the forename, a "family" name
        /// gives the surname, and the first "IMAP Name" gives the mail address and user names. Null
        /// is returned unless a soap:User element was seen and a mail address is set. Any exception
        /// during reading also gives null.
        /// </summary>
        private BasicUser GetScalixUser(String response)
        {
            try
            {
                Boolean userAdded = false;
                XmlReader reader = response.GetReader();
                // we want to ignore whitespace
                reader.MoveToContent();

                BasicUser user = new BasicUser();

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("soap:User"))
                        {
                            // we will only save users with an entry here
                            userAdded = true;
                        }
                        else if (reader.Name.Equals("soap:Name"))
                        {
                            String nameType = reader.GetAttribute("type");
                            // A soap:Name element without a type attribute makes nameType null;
                            // Equals then throws, and the catch below returns null for the whole
                            // user.
                            if (nameType.Equals("user"))
                            {
                                user.Forename = reader.GetAttribute("value");
                            }
                            else if (nameType.Equals("family"))
                            {
                                user.Surname = reader.GetAttribute("value");
                            }
                            else if (nameType.Equals("IMAP Name") && String.IsNullOrEmpty(user.MailAddress))
                            {
                                user.MailAddress = StringUtil.ExtractEmailAddress(reader.GetAttribute("value"), true);
                                if (String.IsNullOrEmpty(user.MailAddress))
                                {
                                    // When no address can be extracted, all three fields are set
                                    // to "ERROR". MailAddress is then non-empty, so the user is
                                    // still returned.
                                    user.ExportUserName = "ERROR";
                                    user.ImportUserName = "ERROR";
                                    user.MailAddress = "ERROR";
                                }
                                else
                                {
                                    user.ExportUserName = user.MailAddress;
                                    // The import name is the part before the first '@', so
                                    // "jdoe@host" gives "jdoe". An address without '@' makes
                                    // IndexOf return -1, Substring throws, and the method returns
                                    // null.
                                    user.ImportUserName = user.MailAddress.Substring(0, user.MailAddress.IndexOf('@'));
                                }
                            }
                        }
                    }
                }

                if (userAdded && !String.IsNullOrEmpty(user.MailAddress))
                {
                    return user;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Geht throug all returnes users and returns a list with all users.
        /// </summary>
        private List<String> GetUsersFromResponse(String response)
        {
            // Collects the handle attribute of every soap:ContainerUsers element. It returns null
            // rather than an empty list when no soap:Users element appears at all.
            List<String> users = new List<String>();
            Boolean usersPresent = false;

            XmlReader reader = response.GetReader();
            // we want to ignore whitespace
            reader.MoveToContent();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("soap:Users"))
                    {
                        // make sure we get some user back. Otherwise this string will not come up.
                        usersPresent = true;
                    }
                    else if (reader.Name.Equals("soap:ContainerUsers"))
                    {
                        // An element without a handle attribute adds a null entry.
                        users.Add(reader.GetAttribute("handle"));
                    }
                }
            }

            if (!usersPresent)
            {
                return null;
            }
            else
            {
                return users;
            }
        }

        /// <summary>
        /// check if an exception exists
        /// If there is an exception, then extract the relevant information
        /// </summary>
        /// <param name="response"></param>
        private void CheckForExceptionResponse(String response)
        {
            // Scans the response for soap:Fault, taking the text of faultcode as the title and of
            // faultstring as the body. When a fault was seen, it throws ScalixExporterException
            // with the title and body on separate lines; otherwise it returns normally.
            XmlReader reader;
            StringBuilder errorMessage;
            String messageTitle = String.Empty;
            String messageBody = String.Empty;
            errorMessage = new StringBuilder();

            Boolean inFault = false;
            reader = response.GetReader();
            // we want to ignore whitespace
            reader.MoveToContent();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals("soap:Body"))
                    {
                        continue;
                    }
                    else if (reader.Name.Equals("soap:Fault"))
                    {
                        inFault = true;
                    }
                    else if (reader.Name.Equals("faultcode"))
                    {
                        messageTitle = reader.ReadElementContentAsString();
                    }
                    else if (reader.Name.Equals("faultstring"))
                    {
                        messageBody = reader.ReadElementContentAsString();
                    }
                }
            }

            // Only the presence of soap:Fault decides whether to throw, so the title or body may
            // be empty in the message.
            if (inFault)
            {
                errorMessage.Append(messageTitle);
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(messageBody);
                throw new ScalixExporterException(errorMessage.ToString());
            }
        }

        /// <summary>
        /// Prefixes "imapuser:" and joins the names with '@', so "u1" and "e1" give
        /// "imapuser:u1@e1".
        /// </summary>
        public static String GetApiUsername(String username, String exportName)
        {
            return "imapuser:" + username + "@" + exportName;
        }
    }
}
