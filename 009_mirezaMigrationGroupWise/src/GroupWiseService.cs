/*
 * Reads GroupWise users, resources and distribution lists in two ways: through the GroupWise COM
 * admin and object libraries, and through the GroupWise 2014 admin REST service. The COM admin
 * members share the _system object. Connect or ConnectByDN must set it before
 * GetGroupWiseDistributionLists, GetGroupWiseDistributionList, GetGroupWiseUserList or
 * GetUserIDList run, and Dispose releases it. Each REST member builds a fresh client from the
 * Configuration through GetRestClient and pages through list results with GetNextId, and most of
 * them turn error status codes into exceptions through ProcessRestException. Every user source
 * maps its records into GroupWiseUser objects whose ObjectRef has the dotted
 * name.postoffice.domain form, and the classes at the end are the JSON shapes that REST responses
 * are deserialized into.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Common;
using Interop.GroupwareTypeLibrary;
using Interop.AdminTypeLibrary;
using NLog;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace mireza.Migration.GroupWise
{
    public class GroupWiseService
    {
        private static Logger _logger = LogManager.GetLogger("GroupWiseService");
		/// <summary>
		/// Set only by Connect or ConnectByDN; until then it is null and the COM admin members
		/// cannot run.
		/// </summary>
		private Interop.AdminTypeLibrary.System _system;
		public Interop.AdminTypeLibrary.System System { get { return _system; } }

		public GroupWiseService()
		{
		}

		/// <summary>
		/// Releases the connected admin system object through ComObjectReleaseUtil; call it once
		/// the COM admin members are no longer needed.
		/// </summary>
		public void Dispose()
		{
			ComObjectReleaseUtil.Release(ref _system);
		}

		/// <summary>
		/// Opens the admin system from a domain path; each call replaces _system with a new
		/// SystemClass instance.
		/// </summary>
		public void Connect(string domainPath)
		{
			_system = new SystemClass();
			_system.Connect(domainPath);
		}

		/// <summary>
		/// Same as Connect, but locates the domain by its directory DN within the given tree.
		/// </summary>
		public void ConnectByDN(string dn, string tree)
		{
			_system= new SystemClass();
			_system.ConnectByDN(dn, tree);
		}

        /// <summary>
        /// Builds the user and resource list from the GroupWise system address book rather than the
        /// admin API, so a user's mailbox status is judged from the Network ID field; the result is
        /// sorted with GroupWiseUser's own ordering.
        /// </summary>
        public List<GroupWiseUser> GetGroupWiseUserListAddressBook(Configuration configuration, Account8 acct)
        {
            List<GroupWiseUser> users = new List<GroupWiseUser>();

            //If no acct then connect using Groupwise login...
            if (acct == null)
            {
                //Connect as trusted application...
                GroupWiseTrustedConnection conn =
                    new GroupWiseTrustedConnection(configuration.GroupWiseTrustedAppName, configuration.GroupWiseTrustedAppKey);
                // For server address A and port P this gives "/ipa-A /ipp-P", the address and port
                // switches passed to the trusted login.
                string connectionParameters =
                    @"/ipa-" + configuration.GroupWiseServerAddress + " /ipp-" + configuration.GroupWiseServerPort;

                //GroupwiseUserName can be in the format Post_Office.Account_ID.User_ID
                acct = conn.LoginTrusted(configuration.GroupwiseUserName, connectionParameters);
            }

            AddressBook addressBook = null;
            AddressBookEntries2 entries = null;
            try
            {
                // A caller-supplied account is used as is; only the address book and entry objects
                // obtained here are released by this method.
                addressBook = acct.GetSystemAddressBook(true);
                entries = (AddressBookEntries2)addressBook.AddressBookEntries;

                // Address book entries are indexed from 1, so i runs from 1 through Count
                // inclusive.
                for (int i = 1; i < entries.Count + 1; i++)
                {
                    AddressBookEntry entry = null;
                    try
                    {
                        // Each entry is released in its own finally, so an exception while reading
                        // one entry still frees it before the outer finally runs.
                        entry = entries.Item(i);
                        if (entry.ObjType == AddressTypeConstants.gwUser || entry.ObjType == AddressTypeConstants.gwResource)
                        {
                            string NetworkID = GroupWiseItemExporter.GetFieldValue("Network ID", entry.Fields);

                            string postOffice = GroupWiseItemExporter.GetFieldValue("Post Office", entry.Fields);
                            string domain = GroupWiseItemExporter.GetFieldValue("Domain", entry.Fields);
                            string userId = GroupWiseItemExporter.GetFieldValue("User ID", entry.Fields);

                            // Entries lacking any of post office, domain or user ID are skipped
                            // entirely, so every listed user can be given a full dotted ObjectRef.
                            if (!string.IsNullOrEmpty(postOffice) && !string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(userId))
                            {
                                string firstName = GroupWiseItemExporter.GetFieldValue("First Name", entry.Fields);
                                string lastName = GroupWiseItemExporter.GetFieldValue("Last Name", entry.Fields);

                                var u = new GroupWiseUser();
                                u.UserName = userId;
                                // An empty first or last name falls back to the user ID, so the
                                // display names are never empty.
                                u.GivenName = (!string.IsNullOrEmpty(firstName))? firstName : userId;
                                u.FamilyName = (!string.IsNullOrEmpty(lastName)) ? lastName : userId;
                                if (entry.ObjType == AddressTypeConstants.gwUser)
                                {
                                    if (!string.IsNullOrEmpty(postOffice) && !string.IsNullOrEmpty(domain))
                                    {
                                        // With user ID "jdoe", post office "PO1" and domain "DOM",
                                        // ObjectRef becomes "jdoe.PO1.DOM".
                                        u.ObjectRef = userId + "." + postOffice + "." + domain;
                                    }
                                    else
                                        u.ObjectRef = string.Empty;

                                    // A user entry with a Network ID counts as having a mailbox;
                                    // one without it is listed as a user without a mailbox.
                                    if (!string.IsNullOrEmpty(NetworkID))
                                    {
                                        u.ObjectType = UserType.UserWithMailbox;
                                    }
                                    else
                                    {
                                        u.ObjectType = UserType.UserWithoutMailbox;
                                    }
                                }
                                else if (entry.ObjType == AddressTypeConstants.gwResource)
                                {
                                    if (!string.IsNullOrEmpty(postOffice))
                                    {
                                        // A resource uses the same full dotted form as users.
                                        u.ObjectRef = userId + "." + postOffice + "." + domain;
                                    }
                                    else
                                        u.ObjectRef = string.Empty;

                                    u.ObjectType = UserType.Resource;
                                }

                                users.Add(u);
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref entry);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref addressBook);
                ComObjectReleaseUtil.Release(ref entries);
            }
            // Sorting uses GroupWiseUser's own comparison; the list holds users and resources
            // together.
            users.Sort();
            return users;
        }

        /// <summary>
        /// Registers a trusted application through the REST service and returns the raw response
        /// body, so the caller must parse whatever the server sends back.
        /// </summary>
        public string CreateGroupWise2014TrustedApplication(Configuration configuration, string applicationName)
        {
            RestClient client = GetRestClient(configuration);

            var request = new RestRequest("system/trustedapps", Method.POST)
            {
            };

            // The camel-case resolver turns the Name property into a "name" key, giving a body
            // such as {"name":"<applicationName>"}.
            string jsonBody =
                JsonConvert.SerializeObject(new ApiTrustedApplication { Name = applicationName },
                    new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);
            ProcessRestException(response);
            return response.Content;
        }

        public void DeleteGroupWise2014TrustedApplication(Configuration configuration, string applicationName)
        {
            RestClient client = GetRestClient(configuration);

            // The application name is put straight into the path segment after system/trustedapps.
            var request = new RestRequest(string.Format("system/trustedapps/{0}", applicationName), Method.DELETE) { };

            IRestResponse response = client.Execute(request);
            ProcessRestException(response);
        }

        /// <summary>
        /// Fetches every GROUP object by following the server's paging cursor: each response's
        /// ResultInfo.NextId is sent back as the nextId query parameter until none is returned.
        /// </summary>
        public List<ApiGroup> GetGroupWise2014DistributionLists(Configuration configuration)
        {
            string nextId = null;
            RestClient client = GetRestClient(configuration);
            List<ApiGroup> groups = new List<ApiGroup>();

            do
            {
                var request = new RestRequest("list/GROUP", Method.GET);
                request.AddHeader("Accept", "application/json");
                // The first page is requested without nextId; later pages pass the cursor from the
                // previous response.
                if (nextId != null)
                    request.AddParameter("nextId", nextId, ParameterType.QueryString);
                IRestResponse<ApiListResponse<ApiGroup>> response = client.Execute<ApiListResponse<ApiGroup>>(request);
                ProcessRestException(response);

                nextId = GetNextId(response);

                // A page with no data or no Object array adds nothing but still lets the loop
                // continue if it carries a cursor.
                if(response.Data != null && response.Data.Object != null)
                    groups.AddRange(response.Data.Object);

            } while (nextId != null);

            return groups;
        }

        /// <summary>
        /// Looks a group up by its name through the name query filter and returns the first match,
        /// or null when the server returns no objects.
        /// </summary>
        public ApiGroup GetGroupWise2014DistributionList(Configuration configuration, string id)
        {
            RestClient client = GetRestClient(configuration);

            var request = new RestRequest("list/GROUP", Method.GET) {};
            request.AddParameter("name", id, ParameterType.QueryString);
            request.AddHeader("Accept", "application/json");
            IRestResponse<ApiListResponse<ApiGroup>> response = client.Execute<ApiListResponse<ApiGroup>>(request);
            ProcessRestException(response);

            ApiGroup group = null;
            if (response.Data != null && response.Data.Object != null && response.Data.Object.Count > 0)
            {
                group = response.Data.Object[0];
            }
            return group;
        }

        /// <summary>
        /// Pages through a group's members with the same nextId cursor loop as the group listing;
        /// the request path comes from the group's UrlPath, so its domain, post office and name
        /// must be filled in.
        /// </summary>
        public List<ApiUser> GetGroupWise2014GroupMembers(Configuration configuration, ApiGroup group)
        {
            string nextId = null;
            RestClient client = GetRestClient(configuration);
            List<ApiUser> users = new List<ApiUser>();

            do
            {
                var request = new RestRequest(group.UrlPath + "/members", Method.GET);
                request.AddHeader("Accept", "application/json");
                if (nextId != null)
                    request.AddParameter("nextId", nextId, ParameterType.QueryString);
                IRestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);
                ProcessRestException(response);

                nextId = GetNextId(response);

                if (response.Data != null && response.Data.Object != null)
                    users.AddRange(response.Data.Object);

            } while (nextId != null);

            return users;
        }

        private static RestClient GetRestClient(Configuration configuration)
        {
            var client = new RestClient(
                $"https://{configuration.GroupWiseServerAddress}:{configuration.GroupWiseAdminPort}/gwadmin-service/")
            {
                UserAgent = "ZenroVo-" + VersionHelper.GetAppVersionString(),
                Authenticator =
                    new HttpBasicAuthenticator(configuration.GroupwiseUserName, configuration.GroupwisePassword)
            };
            return client;
        }

        /// <summary>
        /// Return the live COM collection and item from the connected system; releasing them is
        /// left to the caller.
        /// </summary>
        public DistributionLists GetGroupWiseDistributionLists()
        {
            return _system.DistributionLists;
        }

        public DistributionList GetGroupWiseDistributionList(string id)
        {
            return _system.DistributionLists.Item(id);
        }

        /// <summary>
        /// Checks reachability and credentials by listing domains; it throws on no response at all
        /// and on any status other than exactly 200.
        /// </summary>
        public void TestGroupWise2014Connection(Configuration configuration)
        {
            var client = GetRestClient(configuration);

            var request = new RestRequest("list/DOMAIN", Method.GET);
            request.AddHeader("Accept", "application/json");

            var response = client.Execute(request);
            // A status code of 0 means no HTTP response arrived, so the transport error message is
            // the only detail available.
            if (response.StatusCode == 0)
                throw new Exception(response.ErrorMessage);
            if (response.StatusCode != global::System.Net.HttpStatusCode.OK)
                throw new Exception(string.Format("Error code: {0}. Data: {1}", response.StatusCode, response.Content));
        }

        /// <summary>
        /// Lists users, and resources too when requested, from the REST service; every user is
        /// typed as having a mailbox, records with an empty name are dropped, and unlike the COM
        /// variants the result is not sorted.
        /// </summary>
        public List<GroupWiseUser> GetGroupWise2014UserList(Configuration configuration, bool getResources)
        {
            List<GroupWiseUser> users = new List<GroupWiseUser>();

            var client = GetRestClient(configuration);

            string nextId = null;
            do
            {
                var request = new RestRequest("list/USER", Method.GET);
                request.AddHeader("Accept", "application/json");
                if (nextId != null)
                    request.AddParameter("nextId", nextId, ParameterType.QueryString);
                IRestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);
                ProcessRestException(response);

                nextId = GetNextId(response);

                if (response.Data != null && response.Data.Object != null)
                {
                    foreach (ApiUser info in response.Data.Object)
                    {
                        var u = new GroupWiseUser
                        {
                            UserName = (string.IsNullOrEmpty(info.Name)) ? string.Empty : info.Name,
                            GivenName = (string.IsNullOrEmpty(info.GivenName)) ? string.Empty : info.GivenName,
                            FamilyName = (string.IsNullOrEmpty(info.Surname)) ? string.Empty : info.Surname,
                            ObjectRef = info.Name + "." + info.PostOfficeName + "." + info.DomainName,
                            ObjectType = UserType.UserWithMailbox
                        };
                        if (!string.IsNullOrEmpty(u.UserName))
                            users.Add(u);
                    }
                }

            } while (nextId != null);

            // nextId is null here because the user loop only ends once no cursor is returned, so
            // the resource listing starts from its first page.
            if (getResources)
            {
                do
                {
                    var request = new RestRequest("list/RESOURCE", Method.GET);
                    request.AddHeader("Accept", "application/json");
                    if (nextId != null)
                        request.AddParameter("nextId", nextId, ParameterType.QueryString);
                    IRestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);

                    // Resource requests use their own check, which accepts only status 200 rather
                    // than the 2xx range that ProcessRestException allows.
                    if (response.StatusCode == 0)
                        throw new Exception(response.ErrorMessage);
                    if (response.StatusCode != global::System.Net.HttpStatusCode.OK)
                        throw new Exception(string.Format("Unable to obtain GroupWise resources. Error code: {0}", response.StatusCode));

                    nextId = GetNextId(response);

                    if (response.Data != null && response.Data.Object != null)
                    {
                        foreach (ApiUser info in response.Data.Object)
                        {
                            var u = new GroupWiseUser
                            {
                                UserName = (string.IsNullOrEmpty(info.Name)) ? string.Empty : info.Name,
                                GivenName = (string.IsNullOrEmpty(info.GivenName)) ? string.Empty : info.GivenName,
                                FamilyName = (string.IsNullOrEmpty(info.Surname)) ? string.Empty : info.Surname,
                                ObjectRef = info.Name + "." + info.PostOfficeName + "." + info.DomainName,
                                ObjectType = UserType.Resource
                            };
                            if (!string.IsNullOrEmpty(u.UserName))
                                users.Add(u);
                        }
                    }

                } while (nextId != null);
            }

            return users;
        }

        /// <summary>
        /// Returns the paging cursor from ResultInfo.NextId, or null when the response, its data or
        /// its ResultInfo is missing, which ends the paging loops.
        /// </summary>
        private static string GetNextId<T>(IRestResponse<ApiListResponse<T>> response)
        {
            return (response?.Data?.ResultInfo != null && response?.Data?.ResultInfo?.NextId != null)
                ? response.Data.ResultInfo.NextId
                : null;
        }

        /// <summary>
        /// Status 0 means the request never got a response; any other code outside 200 to 299 is
        /// reported with only the status code.
        /// </summary>
        private static void ProcessRestException(IRestResponse response)
        {
            if (response.StatusCode == 0)
                throw new Exception(response.ErrorMessage);
            if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299)
                throw new Exception(string.Format("Unable to query GroupWise server. Error code: {0}", response.StatusCode));
        }

        /// <summary>
        /// Lists mailbox users, and resources too when requested, through the connected COM admin
        /// system; users without a MailboxID are skipped, and resources use their name for all
        /// three name fields.
        /// </summary>
        public List<GroupWiseUser> GetGroupWiseUserList(bool getResources)
        {
            List<GroupWiseUser> users = new List<GroupWiseUser>();

            Users usersList = null;
            Resources resourcesList = null;
            try
            {
                usersList = _system.Users;
                foreach (User user in usersList)
                {
                    if (String.IsNullOrEmpty(user.MailboxID))
                    {
                        continue;
                    }
                    var u = new GroupWiseUser();
                    u.UserName = (string.IsNullOrEmpty(user.Name)) ? string.Empty : user.Name;
                    u.GivenName = (string.IsNullOrEmpty(user.GivenName)) ? string.Empty : user.GivenName;
                    u.FamilyName = (string.IsNullOrEmpty(user.Surname)) ? string.Empty : user.Surname;
                    // Reads the user's PostOffice and Domain objects to build the dotted
                    // name.postoffice.domain reference.
                    u.ObjectRef = user.Name + "." + user.PostOffice.Name + "." + user.Domain.Name;
                    u.ObjectType = UserType.UserWithMailbox;
                    if (!string.IsNullOrEmpty(u.UserName))
                        users.Add(u);
                }
                if (getResources)
                {
                    resourcesList = _system.Resources;
                    foreach (Resource resource in resourcesList)
                    {
                        var u = new GroupWiseUser();
                        u.UserName = (string.IsNullOrEmpty(resource.Name)) ? string.Empty : resource.Name;
                        u.GivenName = (string.IsNullOrEmpty(resource.Name)) ? string.Empty : resource.Name;
                        u.FamilyName = (string.IsNullOrEmpty(resource.Name)) ? string.Empty : resource.Name;
                        u.ObjectType = UserType.Resource;
                        u.ObjectRef = resource.Name + "." + resource.PostOffice.Name + "." + resource.Domain.Name;
                        if (!string.IsNullOrEmpty(u.UserName))
                            users.Add(u);
                    }
                }
                // The sort and return happen inside try, so both collections are released only
                // after the list has been built.
                users.Sort();
                return users;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref usersList);
                ComObjectReleaseUtil.Release(ref resourcesList);
            }
        }

        /// <summary>
        /// Returns the sorted, non-empty names of all users in the connected system, including
        /// those without a mailbox.
        /// </summary>
        public List<string> GetUserIDList()
        {
            List<string> userList = new List<string>();
            Users users = _system.Users;
            foreach (User user in users)
            {
                if (!String.IsNullOrEmpty(user.Name))
                    userList.Add(user.Name);
            }
            userList.Sort();
            return userList;
        }
    }

    #region GroupWise 2014 serializable member classes

    /// <summary>
    /// JSON shape of a user or resource record returned by the list/USER, list/RESOURCE and group
    /// members endpoints.
    /// </summary>
    public class ApiUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string PostOfficeName { get; set; }
        public string DomainName { get; set; }
        public string Type { get; set; }
    }

    public class ApiTrustedApplication
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Paging cursor of a list response; a null NextId marks the last page.
    /// </summary>
    public class ResultInfo
    {
        public string NextId { get; set; }
    }

    /// <summary>
    /// Wrapper of each list response: the page of records in Object and the cursor in ResultInfo.
    /// </summary>
    public class ApiListResponse<T>
    {
        public List<T> Object { get; set; }
        public ResultInfo ResultInfo { get; set; }
    }

    public class ApiGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PostOfficeName { get; set; }
        public string DomainName { get; set; }
        /// <summary>
        /// With DomainName "dom", PostOfficeName "po" and Name "sales" this gives
        /// "domains/dom/postoffices/po/groups/sales", the REST path of that group.
        /// </summary>
        public string UrlPath
        {
            get
            {
                return string.Format("domains/{0}/postoffices/{1}/groups/{2}", DomainName, PostOfficeName, Name);
            }
        }
    }

    #endregion
}
