/*
 * Reads GroupWise users, resources and distribution lists for migration by three routes: the COM
 * admin object model, a trusted-application login to the system address book, and the admin REST
 * service. The COM routes read the stored _system, so Connect or ConnectByDN must be called first,
 * and Dispose releases it. The address-book route logs in by itself when no account is passed.
 * REST methods build a fresh client for each call from the configuration and page through list
 * endpoints. Each reply's next id is sent back as a query parameter until a reply has none, and
 * transport failures or bad status codes become exceptions. The address-book and COM user lists
 * are sorted, while the REST user list keeps server order.
 */
using mireza.Migration.Core;
using Interop.AdminTypeLibrary;
using NLog;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Net;
using mireza.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace mireza.Migration.GroupWise {
  public class GroupWiseService : IDisposable {
    private static Logger _logger = LogManager.GetLogger("GroupWiseService");

    /// <summary>
    /// COM admin system object. It is null until Connect or ConnectByDN runs, and every COM-backed
    /// method below reads it.
    /// </summary>
    private Interop.AdminTypeLibrary.System _system;
    public Interop.AdminTypeLibrary.System System {
      get {
        return _system;
      }
    }

    public GroupWiseService() {
    }

    /// <summary>
    /// Releases the admin system COM object through the shared release helper.
    /// </summary>
    public void Dispose() {
      ComObjectReleaseUtil.Release(ref _system);
    }

    /// <summary>
    /// Creates a fresh admin system object and connects it to the domain at domainPath.
    /// </summary>
    public void Connect(string domainPath) {
      _system = new SystemClass();
      _system.Connect(domainPath);
    }

    /// <summary>
    /// Connects by distinguished name and tree instead of a domain path.
    /// </summary>
    public void ConnectByDN(string dn, string tree) {
      _system = new SystemClass();
      _system.ConnectByDN(dn, tree);
    }

    /// <summary>
    /// Builds the user list from the system address book instead of the admin objects. It keeps
    /// only user and resource entries that have a post office, domain and user ID. A missing first
    /// or last name falls back to the user ID, so user abc with no names gets GivenName and
    /// FamilyName abc.
    /// </summary>
    public List<GroupWiseUser> GetGroupWiseUserListAddressBook(Configuration configuration, Interop.GroupwareTypeLibrary.Account8 acct) {
      List<GroupWiseUser> users = new List<GroupWiseUser>();

      // With no account passed, logs in as the configured admin user through the trusted
      // application. Server address and port go in as /ipa- and /ipp- switches, so host gw1 with
      // port 1677 gives "/ipa-gw1 /ipp-1677".
      if (acct == null) {
        GroupWiseTrustedConnection trustedAdminTester = new GroupWiseTrustedConnection(configuration.GroupWiseTrustedAppName, configuration.GroupWiseTrustedAppKey);
        string requestActionsData = "/ipa-" + configuration.GroupWiseServerAddress + " /ipp-" + configuration.GroupWiseServerPort.ToString();
        acct = trustedAdminTester.LoginTrusted(configuration.GroupwiseUserName, requestActionsData);
      }

      Interop.GroupwareTypeLibrary.AddressBook systemBook = null;
      Interop.GroupwareTypeLibrary.AddressBookEntries2 addressBookEntries = null;
      try {
        systemBook = acct.GetSystemAddressBook(true);

        addressBookEntries = (Interop.GroupwareTypeLibrary.AddressBookEntries2)systemBook.AddressBookEntries;
        // Address book collections are 1-based, so u runs from 1 through Count inclusive.
        for (int u = 1; u < addressBookEntries.Count + 1; u++) {
          Interop.GroupwareTypeLibrary.AddressBookEntry adbEntry = null;
          try {

            adbEntry = addressBookEntries.Item(u);
            // Distribution lists and every other entry kind are skipped.
            if (adbEntry.ObjType == Interop.GroupwareTypeLibrary.AddressTypeConstants.agiUser
              || adbEntry.ObjType == Interop.GroupwareTypeLibrary.AddressTypeConstants.agiResource) {

              string gwNetworkID = GroupWiseItemExporter.GetFieldValue("Network ID", adbEntry.Fields);
              string gwPostOffice = GroupWiseItemExporter.GetFieldValue("Post Office", adbEntry.Fields);
              string gwDomain = GroupWiseItemExporter.GetFieldValue("Domain", adbEntry.Fields);
              string gwUserId = GroupWiseItemExporter.GetFieldValue("User ID", adbEntry.Fields);

              // Entries without post office, domain or user ID cannot form a dotted reference, so
              // they are dropped.
              if (!string.IsNullOrEmpty(gwPostOffice) && !string.IsNullOrEmpty(gwDomain) && !string.IsNullOrEmpty(gwUserId)) {

                string nativeGivenName = GroupWiseItemExporter.GetFieldValue("First Name", adbEntry.Fields);
                string nativeFamilyName = GroupWiseItemExporter.GetFieldValue("Last Name", adbEntry.Fields);

                GroupWiseUser user = new GroupWiseUser() {
                  UserName = gwUserId,
                  GivenName = !string.IsNullOrEmpty(nativeGivenName) ? nativeGivenName : gwUserId,
                  FamilyName = !string.IsNullOrEmpty(nativeFamilyName) ? nativeFamilyName : gwUserId
                };
                if (adbEntry.ObjType == Interop.GroupwareTypeLibrary.AddressTypeConstants.agiUser) {

                  if (!string.IsNullOrEmpty(gwPostOffice) && !string.IsNullOrEmpty(gwDomain)) {
                    // For example, user abc on post office po1 in domain dom1 gives abc.po1.dom1.
                    user.ObjectRef = gwUserId + "." + gwPostOffice + "." + gwDomain;
                  } else {
                    user.ObjectRef = string.Empty;
                  }

                  // A network ID decides between User and Mailbox; an empty one makes the entry a
                  // plain mailbox.
                  if (!string.IsNullOrEmpty(gwNetworkID)) {
                    user.ObjectType = Core.UserType.User;
                  } else {
                    user.ObjectType = Core.UserType.Mailbox;
                  }

                } else if (adbEntry.ObjType == Interop.GroupwareTypeLibrary.AddressTypeConstants.agiResource) {

                  if (!string.IsNullOrEmpty(gwPostOffice)) {
                    // A resource uses the same reference as a user: resource.postoffice.domain.
                    user.ObjectRef = gwUserId + "." + gwPostOffice + "." + gwDomain;
                  } else {
                    user.ObjectRef = string.Empty;
                  }

                  user.ObjectType = Core.UserType.Resource;

                }

                users.Add(user);
              }
            }
          } finally {
            // Each entry is released on every iteration, even when reading its fields throws.
            ComObjectReleaseUtil.Release(ref adbEntry);
          }
        }
      } finally {
        // The book and the entry collection are released on every exit path, including exceptions.
        ComObjectReleaseUtil.Release(ref systemBook);
        ComObjectReleaseUtil.Release(ref addressBookEntries);
      }

      // Orders users with GroupWiseUser's default comparer.
      users.Sort();

      return users;
    }

    #region GroupWise 2014
    /// <summary>
    /// Posts a camel-cased JSON body such as {"name":"app"} to system/trustedapps. It returns the
    /// raw reply body and throws on a failed request or any non-2xx status.
    /// </summary>
    public string CreateGroupWise2014TrustedApplication(Configuration configuration, String applicationName) {
      RestClient client = GetRestClient(configuration);
      RestRequest request = new RestRequest("system/trustedapps", Method.POST);
      string trustedApp = JsonConvert.SerializeObject(new ApiTrustedApplication() {
        Name = applicationName
      }, new JsonSerializerSettings {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
      });
      request.AddHeader("Content-Type", "application/json");
      request.AddParameter("application/json", trustedApp, ParameterType.RequestBody);
      IRestResponse response = client.Execute(request);
      ProcessRestException(response);

      return response.Content;

    }

    /// <summary>
    /// Deletes the named trusted application. It throws on a failed request or any non-2xx status.
    /// </summary>
    public void DeleteGroupWise2014TrustedApplication(Configuration configuration, String applicationName) {
      RestClient client = GetRestClient(configuration);
      RestRequest request = new RestRequest(string.Format("system/trustedapps/{0}", applicationName), Method.DELETE);
      IRestResponse response = client.Execute(request);
      ProcessRestException(response);
    }

    /// <summary>
    /// Pages through list/GROUP: each request after the first passes the previous reply's nextId,
    /// and the loop ends when a reply carries none. A page without data adds nothing but paging
    /// continues if it returned a next id.
    /// </summary>
    public List<ApiGroup> GetGroupWise2014DistributionLists(Configuration configuration) {
      string nextId = null;
      RestClient client = GetRestClient(configuration);
      List<ApiGroup> distributionLists = new List<ApiGroup>();
      do {
        RestRequest request = new RestRequest("list/GROUP", Method.GET);
        request.AddHeader("Accept", "application/json");
        if (nextId != null) {
          request.AddParameter("nextId", nextId, ParameterType.QueryString);
        }
        IRestResponse<ApiListResponse<ApiGroup>> response = client.Execute<ApiListResponse<ApiGroup>>(request);
        ProcessRestException(response);
        nextId = GetNextId<ApiGroup>(response);
        if (response.Data != null && response.Data.Object != null) {
          distributionLists.AddRange(response.Data.Object);
        }
      } while (nextId != null);
      return distributionLists;
    }

    /// <summary>
    /// Sends id as the name filter and returns the first matching group, or null when the reply is
    /// empty or has no data.
    /// </summary>
    public ApiGroup GetGroupWise2014DistributionList(Configuration configuration, string id) {
      RestClient client = GetRestClient(configuration);
      RestRequest request = new RestRequest("list/GROUP", Method.GET);
      request.AddParameter("name", id, ParameterType.QueryString);
      request.AddHeader("Accept", "application/json");
      IRestResponse<ApiListResponse<ApiGroup>> response = client.Execute<ApiListResponse<ApiGroup>>(request);
      ProcessRestException(response);
      ApiGroup distributionList = null;
      if (response.Data != null && response.Data.Object != null && response.Data.Object.Count > 0) {
        distributionList = response.Data.Object[0];
      }
      return distributionList;
    }

    /// <summary>
    /// group must have DomainName, PostOfficeName and Name set, because UrlPath builds the members
    /// path from them. Paging works the same way as in the group list.
    /// </summary>
    public List<ApiUser> GetGroupWise2014GroupMembers(Configuration configuration, ApiGroup group) {
      string nextId = null;
      RestClient client = GetRestClient(configuration);
      List<ApiUser> distributionListMembers = new List<ApiUser>();
      do {
        RestRequest request = new RestRequest($"{group.UrlPath}/members", Method.GET);
        request.AddHeader("Accept", "application/json");
        if (nextId != null) {
          request.AddParameter("nextId", nextId, ParameterType.QueryString);
        }
        IRestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);
        ProcessRestException(response);
        nextId = GetNextId<ApiUser>(response);
        if (response.Data != null && response.Data.Object != null) {
          distributionListMembers.AddRange(response.Data.Object);
        }
      } while (nextId != null);
      return distributionListMembers;
    }


    /// <summary>
    /// Targets the gwadmin-service base path over HTTPS on GroupWiseAdminPort. This is not the
    /// GroupWiseServerPort used for trusted logins. It authenticates with basic auth from the
    /// configured admin name and password.
    /// </summary>
    private static RestClient GetRestClient(Configuration configuration) {
      return new RestClient($"https://{configuration.GroupWiseServerAddress}:{configuration.GroupWiseAdminPort}/gwadmin-service/") {
        UserAgent = VersionHelper.GetUserAgent(),
        Authenticator = new HttpBasicAuthenticator(configuration.GroupwiseUserName, configuration.GroupwisePassword)
      };
    }
    #endregion

    /// <summary>
    /// Needs Connect or ConnectByDN first, since _system is otherwise null.
    /// </summary>
    public DistributionLists GetGroupWiseDistributionLists() {
      return _system.DistributionLists;
    }

    /// <summary>
    /// Looks up one distribution list by id in the connected admin system.
    /// </summary>
    public DistributionList GetGroupWiseDistributionList(string id) {
      return _system.DistributionLists.Item(id);
    }

    #region GroupWise 2014
    /// <summary>
    /// Lists domains only to probe reachability and credentials. Unlike ProcessRestException it
    /// accepts only status 200, not any 2xx. Status 0 means no HTTP reply arrived, so RestSharp's
    /// error message is thrown instead.
    /// </summary>
    public void TestGroupWise2014Connection(Configuration configuration) {
      RestClient client = GetRestClient(configuration);
      RestRequest request = new RestRequest("list/DOMAIN", Method.GET);
      request.AddHeader("Accept", "application/json");
      IRestResponse response = client.Execute(request);

      if (response.StatusCode == 0) {
        throw new Exception(response.ErrorMessage);
      } else if (response.StatusCode != HttpStatusCode.OK) {
        throw new Exception($"Error code: {response.StatusCode}. Data: {response.Content}");
      }
    }

    /// <summary>
    /// Collects users, and optionally resources, from the REST list endpoints into one unsorted
    /// list. Entries with an empty name are dropped, and empty given or family names become empty
    /// strings.
    /// </summary>
    public List<GroupWiseUser> GetGroupWise2014UserList(Configuration configuration, bool getResources) {
      List<GroupWiseUser> users = new List<GroupWiseUser>();
      RestClient client = GetRestClient(configuration);
      string nextId = null;

      // get all users
      do {
        RestRequest request = new RestRequest("list/USER", Method.GET);
        request.AddHeader("Accept", "application/json");
        if (nextId != null) {
          request.AddParameter("nextId", nextId, ParameterType.QueryString);
        }
        IRestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);
        ProcessRestException(response);

        nextId = GetNextId(response);
        if (response.Data != null && response.Data.Object != null) {
          foreach (var acct in response.Data.Object) {
            // ObjectRef concatenation turns a null part into an empty one, so name abc, no post
            // office and domain dom1 give abc..dom1.
            var u = new GroupWiseUser() {
              UserName = string.IsNullOrEmpty(acct.Name) ? string.Empty : acct.Name,
              GivenName = string.IsNullOrEmpty(acct.GivenName) ? string.Empty : acct.GivenName,
              FamilyName = string.IsNullOrEmpty(acct.Surname) ? string.Empty : acct.Surname,
              ObjectRef = acct.Name + "." + acct.PostOfficeName + "." + acct.DomainName,
              ObjectType = Core.UserType.User
            };
            if (!string.IsNullOrEmpty(u.UserName)) {
              users.Add(u);
            }
          }
        }
      } while (nextId != null);

      // The user loop only exits with nextId null, so resource paging starts at the first page.
      if (getResources) {
        // get all resources
        do {
          RestRequest request = new RestRequest("list/RESOURCE", Method.GET);
          request.AddHeader("Accept", "application/json");
          if (nextId != null) {
            request.AddParameter("nextId", nextId, ParameterType.QueryString);
          }
          IRestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);

          // Resources accept only status 200 here and use their own error message, rather than the
          // shared 2xx check.
          if (response.StatusCode == 0) {
            throw new Exception(response.ErrorMessage);
          } else if (response.StatusCode != HttpStatusCode.OK) {
            throw new Exception($"Unable to obtain GroupWise resources. Error code: {response.StatusCode}");
          }

          nextId = GetNextId(response);
          if (response.Data != null && response.Data.Object != null) {
            foreach (var acct in response.Data.Object) {
              var u = new GroupWiseUser() {
                UserName = string.IsNullOrEmpty(acct.Name) ? string.Empty : acct.Name,
                GivenName = string.IsNullOrEmpty(acct.GivenName) ? string.Empty : acct.GivenName,
                FamilyName = string.IsNullOrEmpty(acct.Surname) ? string.Empty : acct.Surname,
                ObjectRef = acct.Name + "." + acct.PostOfficeName + "." + acct.DomainName,
                ObjectType = Core.UserType.Resource
              };
              if (!string.IsNullOrEmpty(u.UserName)) {
                users.Add(u);
              }
            }
          }
        } while (nextId != null);
      }
      return users;
    }

    /// <summary>
    /// Returns the next page token, or null when the reply, its data or its ResultInfo is missing;
    /// a null ends the callers' paging loops.
    /// </summary>
    private static string GetNextId<T>(IRestResponse<ApiListResponse<T>> response) {
      if (response?.Data?.ResultInfo != null && response.Data.ResultInfo.NextId != null) {
        return response.Data.ResultInfo.NextId;
      }
      return null;
    }

    /// <summary>
    /// Status 0 means the request got no HTTP reply, such as a refused connection, so the transport
    /// error message is thrown. Any status outside 200 to 299 throws with its code, and successful
    /// replies pass silently.
    /// </summary>
    private static void ProcessRestException(IRestResponse response) {
      if (response.StatusCode == 0) {
        throw new Exception(response.ErrorMessage);
      } else if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299) {
        throw new Exception($"Unable to query GroupWise server. Error code: {response.StatusCode}");
      }
    }
    #endregion

    /// <summary>
    /// Reads users, and optionally resources, from the connected admin system, so Connect must come
    /// first. Users without a mailbox ID are skipped. Resources reuse their name as user, given and
    /// family name. The combined list is sorted before being returned.
    /// </summary>
    public List<GroupWiseUser> GetGroupWiseUserList(bool getResources) {
      List<GroupWiseUser> users = new List<GroupWiseUser>();

      Interop.AdminTypeLibrary.Users gwUsers = null;
      Interop.AdminTypeLibrary.Resources gwResources = null;
      try {
        gwUsers = _system.Users;
        foreach (Interop.AdminTypeLibrary.User gwUser in gwUsers) {
          if (!string.IsNullOrEmpty(gwUser.MailboxID)) {
            var n = new GroupWiseUser() {
              UserName = string.IsNullOrEmpty(gwUser.Name) ? string.Empty : gwUser.Name,
              GivenName = string.IsNullOrEmpty(gwUser.GivenName) ? string.Empty : gwUser.GivenName,
              FamilyName = string.IsNullOrEmpty(gwUser.Surname) ? string.Empty : gwUser.Surname,
              ObjectRef = gwUser.Name + "." + ((Interop.AdminTypeLibrary.PostOffice)gwUser.PostOffice).Name + "."
                + ((Interop.AdminTypeLibrary.Domain)gwUser.Domain).Name,
              ObjectType = Core.UserType.User
            };

            if (!string.IsNullOrEmpty(n.UserName)) {
              users.Add(n);
            }
          }
        }

        if (getResources) {
          gwResources = _system.Resources;
          foreach (Interop.AdminTypeLibrary.Resource gwResource in gwResources) {
            var n = new GroupWiseUser() {
              UserName = string.IsNullOrEmpty(gwResource.Name) ? string.Empty : gwResource.Name,
              GivenName = string.IsNullOrEmpty(gwResource.Name) ? string.Empty : gwResource.Name,
              FamilyName = string.IsNullOrEmpty(gwResource.Name) ? string.Empty : gwResource.Name,
              ObjectType = Core.UserType.Resource,
              ObjectRef = gwResource.Name + "." + ((Interop.AdminTypeLibrary.PostOffice)gwResource.PostOffice).Name + "."
                + ((Interop.AdminTypeLibrary.Domain)gwResource.Domain).Name
            };

            if (!string.IsNullOrEmpty(n.UserName)) {
              users.Add(n);
            }
          }
        }

        users.Sort();
        return users;
      } finally {
        // Both collections are released in finally, so they are freed even when enumeration or a
        // cast throws.
        ComObjectReleaseUtil.Release(ref gwUsers);
        ComObjectReleaseUtil.Release(ref gwResources);
      }
    }

    /// <summary>
    /// Returns the sorted names of all admin-system users whose name is non-empty, including users
    /// with no mailbox ID. Connect must come first.
    /// </summary>
    public List<string> GetUserIDList() {
      List<string> userIDs = new List<string>();
      foreach (Interop.AdminTypeLibrary.User gwUser in _system.Users) {
        if (!string.IsNullOrEmpty(gwUser.Name)) {
          userIDs.Add(gwUser.Name);
        }
      }

      userIDs.Sort();
      return userIDs;
    }
  }
}
