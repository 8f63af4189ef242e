/*
 * Lists users from the Google Admin Directory API and turns each one into a UserConfiguration for
 * migration. The public GetUserList checks its parameters and then branches. With a query, it
 * pages through one list request. Without one, it runs 39 prefix queries in parallel, at most 10
 * at a time, and merges the results by lowercase original email. Both paths share the private
 * paging loop, which stops early on cancellation and reports its running count through
 * UsersObtainedHandler. Each request covers either the whole customer or one domain and asks only
 * for EXPORTABLE_USER_FIELDS.
 */
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Requests;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mireza.Migration.Core;
using mireza.Migration.Google.DomainUsers;

using mireza.Common;
using NLog;

namespace mireza.Migration.Google
{
    public class GoogleDirectoryUserLookupService
        : IGoogleDirectoryUserLookupService
    {
        private static readonly NLog.Logger _Logger = LogManager.GetLogger("Logging");

        public GoogleDirectoryUserLookupService()
        { }

        public List<UserConfiguration> GetUserList(CancellationToken cancellationToken, UsersLookupServiceParameters parameters)
        {
            ThrowIf.Argument.IsNull(cancellationToken, nameof(cancellationToken));
            ThrowIf.Argument.IsNull(parameters, nameof(parameters));
            // CustomerId is required on both paths, although ConfigureListRequest only uses it
            // when AllDomains is set.
            ThrowIf.Argument.IsEmpty(parameters.CustomerId, nameof(parameters.CustomerId));

            // A query that is empty or only whitespace counts as no query, so the prefix sweep
            // runs instead.
            if (string.IsNullOrWhiteSpace(parameters.Query))
            {
                return GetUserListWithoutQuery(cancellationToken, parameters);
            }

            return GetUserListWithQuery(parameters, cancellationToken);
        }

        /// <summary>
        /// Gets a list of users matching the given query
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>List of user configurations</returns>
        List<UserConfiguration> GetUserListWithQuery(
            UsersLookupServiceParameters parameters, CancellationToken cancellationToken)
        {
            ThrowIf.Argument.IsNull(parameters, nameof(parameters));
            ThrowIf.Argument.IsEmpty(parameters.Query, nameof(parameters.Query));
            UsersResource.ListRequest userListRequest =
                ConfigureListRequest(parameters);

            return GetUserList(parameters, userListRequest, cancellationToken);
        }

        private List<UserConfiguration> GetUserListWithoutQuery(
            CancellationToken cancellationToken, UsersLookupServiceParameters parameters)
        {
            // Written to by the parallel bodies at the same time. Keying by lowercase email
            // removes users returned by more than one prefix, and the last write wins.
            ConcurrentDictionary<string, UserConfiguration> users
            = new ConcurrentDictionary<string, UserConfiguration>();

            try
            {
                // An exception thrown in any prefix body reaches here wrapped in an
                // AggregateException. It is flattened into a single GoogleExporterException
                // message, and the partial results are dropped.
                Parallel.ForEach(GeneratePrefixes(), new ParallelOptions
                {
                    MaxDegreeOfParallelism = 10
                },
                (prefix) =>
                {
                    UsersResource.ListRequest userListRequest =
                    ConfigureListRequest(parameters, prefix);

                    var users_obtained = GetUserList(parameters,
                    userListRequest, cancellationToken);

                    _Logger.Trace($"users_obtained: {users_obtained.Count}, prefix: {prefix}");

                    foreach (var user in users_obtained)
                    {
                        // CreateUserConfiguration returns null when building an entry fails, and
                        // the paging loop adds that null to its list, so nulls must be skipped
                        // here.
                        if (user is null)
                        {
                            continue;
                        }

                        try
                        {
                            // A failure here is logged with its prefix and rethrown, which ends
                            // the parallel loop through the AggregateException handler.
                            users[user.OriginalEmail.ToLowerInvariant()] = user;
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error(ex, $"prefix: {prefix}");
                            throw;
                        }
                    }
                });
            }
            catch (AggregateException ex)
            {
                throw new GoogleExporterException(ex.GetFlattenedMessage());
            }

            return users.Values.ToList();
        }

        private List<UserConfiguration> GetUserList(
           UsersLookupServiceParameters parameters,
           UsersResource.ListRequest getUserListRequest,
           CancellationToken cancellationToken)
        {
            global::Google.Apis.Admin.Directory.directory_v1.Data.Users users;
            var userList = new List<UserConfiguration>();
            // Each pass fetches one page with retry and appends the converted users. A pass ends
            // when PageToken is null or empty, or when cancellation is requested, in which case
            // the users collected so far are returned.
            do
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                users = getUserListRequest.ExecuteWithRetry(parameters.Configuration,
                caller: $"{nameof(GetUserList)}:Iteration");

                // In a do-while, continue jumps to the loop condition. Clearing PageToken
                // therefore ends paging when a fetch yields null.
                if (users is null)
                {
                    getUserListRequest.PageToken = null;
                    continue;
                }

                // The token is stored before the empty-page check, so a page with no users but
                // with a next token still leads to the next fetch.
                getUserListRequest.PageToken = users.NextPageToken;

                if (users.UsersValue is null ||
                    !users.UsersValue.Any())
                { continue; }

                foreach (global::Google.Apis.Admin.Directory.directory_v1.Data.User user in users.UsersValue)
                {
                    // Users without a primary email are skipped. Conversion failures are logged,
                    // and that user is left out while paging goes on.
                    if (!(user is null) &&
                        !string.IsNullOrEmpty(user.PrimaryEmail))
                    {
                        try
                        {
                            userList.Add(
                            CreateUserConfiguration(user, parameters.Configuration));
                        }
                        catch (Exception ex)
                        {
                            _Logger.Warn(ex, "Failed Creating User Configuration for {0}",
                            user.PrimaryEmail);
                        }
                    }
                }

                // Called once per page with the running total for this request and two zeros. On
                // the prefix path each prefix reports its own count, not the merged total.
                if (!(parameters.UsersObtainedHandler is null) &&
                parameters.UserId != null)
                {
                    parameters.UsersObtainedHandler(parameters.UserId, userList.Count, 0, 0);
                }
            } while (!(string.IsNullOrEmpty(getUserListRequest.PageToken)));

            return userList;
        }

        private UsersResource.ListRequest ConfigureListRequest(
            UsersLookupServiceParameters parameters,
            string prefix = null)
        {
            var userListRequest = parameters.DirectoryService.Users.List();
            // A non-empty prefix replaces parameters.Query, so prefix requests never combine with
            // a user query.
            userListRequest.Query = !(string.IsNullOrEmpty(prefix)) ?
                prefix : parameters.Query;
            // At most 500 users come back per page. Larger result sets are read through the page
            // token in GetUserList.
            userListRequest.MaxResults = 500;
            if (parameters.AllDomains)
            {
                userListRequest.Customer = parameters.CustomerId;
            }
            else
            {
                userListRequest.Domain = parameters.Domain;
            }

            userListRequest.Fields = GoogleFields.EXPORTABLE_USER_FIELDS;

            return userListRequest;
        }

        /// <summary>
        /// Returns 39 strings: "a", "e" and "i", then "...0" to "...9", then "...a" to "...z",
        /// since 97 to 122 are the ASCII codes of the lowercase letters.
        /// </summary>
        private static List<string> GeneratePrefixes()
        {
            var users = new List<string>() { "a", "e", "i" };

            for (var i = 0; i < 10; i++)
            {
                users.Add("..." + i.ToString());
            }

            for (var i = 97; i < 123; i++)
            {
                users.Add("..." + ((char)i).ToString());
            }

            return users;
        }

        /// <summary>
        /// Creates UserConfiguration
        /// </summary>
        /// <param name="user"></param>
        /// <param name="configuration"></param>
        /// <returns>Object UserConfiguration or Null if there is
        /// an Exception Building User Entry for Google Users
        /// </returns>
        private static UserConfiguration CreateUserConfiguration(
            User user, Configuration configuration)
        {
            ThrowIf.Argument.IsNull(user, nameof(user));
            try
            {
                // ExportName is the lowercase primary email. ImportName is the local part of the
                // email combined with configuration.ImportDomain by the helper, then lowercased.
                UserConfiguration userConfiguration
                = new UserConfiguration(configuration)
                {
                    ExportName = user.PrimaryEmail.ToLowerInvariant(),
                    ImportName = AsUserEmailHelper
                    .ImportExportAsEmailAddress(
                    StringUtil.GetEmailNamePart(user.PrimaryEmail),
                    configuration.ImportDomain, false).ToLowerInvariant(),
                    GivenName = user.Name is null ? string.Empty
                    : user.Name.GivenName,
                    FamilyName = user.Name is null ? string.Empty
                    : user.Name.FamilyName,

                    ObjectType = UserType.User,
                    ExportObjectType = UserType.User,

                    ProcessMail = true,
                    ProcessCalendar = true,
                    ProcessContacts = true,
                    ProcessUser = true,
                    ProcessDocuments = true,
                    ProcessSites = true,
                    Password = PasswordGenerator.Generate(10),
                    IsSuspended = user.Suspended ?? false,
                    OriginalEmail = user.PrimaryEmail,
                    ObjectRef = user.Id
                };

                return userConfiguration;
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Failed Building User Entry for {0}",
                user.PrimaryEmail);
            }

            // Reached only when building the entry threw, after the warning is logged.
            return null;
        }
    }
}
