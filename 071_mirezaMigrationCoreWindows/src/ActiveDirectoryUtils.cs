/*
 * Collects security principals as ActiveDirectoryPrincipal entries, each with an Id in DOMAIN\name
 * form, an Address and a user-or-group tag. Domain users and groups come from paged
 * PrincipalSearcher queries that share one domain PrincipalContext. That combined list is
 * de-duplicated with PrincipalEqualityComparer and sorted by Id. Local principals come from WMI
 * queries; SearchPrincipalType appends their results to a list owned by the caller, which sorts it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Management;
using System.Security.Principal;
using NLog;

namespace mireza.Migration.Core.Windows
{
    public class ActiveDirectoryUtils
    {
        private static readonly Logger _logger = LogManager.GetLogger("ActiveDirectoryUtils");

        public static List<ActiveDirectoryPrincipal> GetActiveDirectoryUsers()
        {
            _logger.Debug("ActiveDirectoryUtils.GetActiveDirectoryUsers()");

            var principals = new List<ActiveDirectoryPrincipal>();

            // Binds to the domain of the current machine or user; the context stays open until
            // both the user search and the group search finish.
            using (var pc = new PrincipalContext(ContextType.Domain))
            {
            using (var yourprincipal = new UserPrincipal(pc))
            {
                // Setting PageSize on the underlying DirectorySearcher turns on paged retrieval;
                // without it, results stop at the server's size limit.
                using (var searcher = new PrincipalSearcher(yourprincipal))
                {
                    ((System.DirectoryServices.DirectorySearcher)searcher.GetUnderlyingSearcher()).PageSize = 500;
                    _logger.Debug("ActiveDirectoryUtils.GetActiveDirectoryUsers() - searching AD users with the provided filter");
                    foreach (var result in searcher.FindAll())
                    {
                        if (result is UserPrincipal p)
                        {
                            try
                            {
                                // Translating the SID yields the DOMAIN\name form and throws when
                                // the SID cannot be mapped, so such users are logged and left out.
                                // Address is the user's e-mail and may be null.
                                principals.Add(new ActiveDirectoryPrincipal { Id = p.Sid.Translate(typeof(NTAccount)).ToString(), Address = p.EmailAddress, PrincipalType = PrincipalType.User });
                            }
                            catch (Exception e)
                            {
                                _logger.Warn("Could not translate principal id for the account {0}, exception: {1}", p.SamAccountName, e.Message);
                            }
                        }
                    }
                }
            }
            using (var yourprincipal = new GroupPrincipal(pc))
            {
                using (var searcher = new PrincipalSearcher(yourprincipal))
                {
                    ((System.DirectoryServices.DirectorySearcher)searcher.GetUnderlyingSearcher()).PageSize = 500;
                    _logger.Debug("ActiveDirectoryUtils.GetActiveDirectoryUsers() - searching AD groups with the provided filter");
                    foreach (var result in searcher.FindAll())
                    {
                        if (result is GroupPrincipal p)
                        {
                            try
                            {
                                // The null-conditional chain yields null when the entry, the mail
                                // property or its value is missing.
                                var attribute = ((System.DirectoryServices.DirectoryEntry)p.GetUnderlyingObject())?.Properties["mail"]?.Value?.ToString();
                                var sid = p.Sid.Translate(typeof(NTAccount)).ToString();
                                    // A group without mail uses its account name as Address, so
                                    // DOMAIN\Sales gets the Address DOMAIN\Sales.
                                    principals.Add(new ActiveDirectoryPrincipal { Id = sid, Address = (string.IsNullOrEmpty(attribute)) ? sid : attribute, PrincipalType = PrincipalType.Group });
                                }
                                catch (Exception e)
                            {
                                _logger.Warn("Could not translate principal id for the group {0}, exception: {1}", p.SamAccountName, e.Message);
                            }

                        }
                    }
                }
            }
            }

            // Distinct keeps the first occurrence in list order, and users were added before
            // groups, so a user wins over a group that the comparer deems equal; the survivors are
            // then sorted by Id.
            return principals.Distinct(new PrincipalEqualityComparer()).OrderBy(x => x.Id).ToList();
        }

        /// <summary>
        /// Local accounts come from WMI; Win32_Group entries are tagged Group, and a fixed
        /// Authenticated Users entry is always appended.
        /// </summary>
        public static List<ActiveDirectoryPrincipal> GetLocalUsers()
        {
            var localUsers = new List<ActiveDirectoryPrincipal>();

            // The queries run in the order users, groups, system accounts, and system accounts are
            // tagged User; unlike the domain lookup, no de-duplication happens before sorting.
            SearchPrincipalType(new SelectQuery("Win32_UserAccount"), localUsers, PrincipalType.User);
            SearchPrincipalType(new SelectQuery("Win32_Group"), localUsers, PrincipalType.Group);
            SearchPrincipalType(new SelectQuery("Win32_SystemAccount"), localUsers, PrincipalType.User);
            localUsers.Add(new ActiveDirectoryPrincipal { Id = @"NT AUTHORITY\Authenticated Users", Address = @"NT AUTHORITY\Authenticated Users", PrincipalType = PrincipalType.User });


            return localUsers.OrderBy(x => x.Id).ToList();
        }

        public static List<ActiveDirectoryPrincipal> GetLocalGroups()
        {
            var localUsers = new List<ActiveDirectoryPrincipal>();

            SearchPrincipalType(new SelectQuery("Win32_Group"), localUsers, PrincipalType.Group);

            return localUsers.OrderBy(x => x.Id).ToList();
        }
        /// <summary>
        /// Adds one entry per WMI object without sorting; Id and Address are both Domain\Name, and
        /// a null Domain or Name formats as empty, giving for example \Name.
        /// </summary>
        private static void SearchPrincipalType(ObjectQuery query, ICollection<ActiveDirectoryPrincipal> localUsers, PrincipalType principalType)
        {
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (var envVar in searcher.Get().Cast<ManagementObject>())
                {
                    localUsers.Add(new ActiveDirectoryPrincipal { Id = string.Format(@"{0}\{1}", envVar["Domain"], envVar["Name"]), Address = string.Format(@"{0}\{1}", envVar["Domain"], envVar["Name"]), PrincipalType = principalType });
                }
            }
        }
    }
}
