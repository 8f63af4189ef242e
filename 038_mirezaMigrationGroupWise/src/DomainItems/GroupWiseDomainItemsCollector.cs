/*
 * Collects a GroupWise source's user and group names for a readiness check by filling in the hooks
 * of BaseDomainItemsCollector. ObtainDomainItems reads users in one of three ways chosen from the
 * configuration and turns them into export names. It then adds groups from a helper built by the
 * injected factory, raising a progress event after users and again after groups. The cancellation
 * token is checked after each lookup, and the GroupWise service is disposed however the method
 * exits.
 */
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using mireza.Migration.Core.Groups;
using mireza.Migration.GroupWise;
using NLog;
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace mireza.Migration.Groupwise.DomainItems
{
    public class GroupWiseDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseDomainItemsCollector");

        private IGroupExporterHelperFactory _groupExporterHelperFactory;

        public GroupWiseDomainItemsCollector(Configuration configuration,
            IGroupExporterHelperFactory groupExporterHelperFactory,
            CancellationToken token)
            : base(configuration, token) {
            
            // Rejecting a missing factory here matters because GetGroups calls it without
            // checking.
            if (groupExporterHelperFactory == null) throw new ArgumentNullException("groupExporterHelperFactory");
            _groupExporterHelperFactory = groupExporterHelperFactory;
        }

        protected override DomainItemsResult ObtainDomainItems() {
            var result = new DomainItemsResult(_configuration.ExportDomain);

            // The using block disposes the service on return, on an exception and on cancellation
            // alike.
            using (var groupWise = new GroupWiseService()) {
                List<GroupWiseUser> groupWiseUsers;

                // The GroupWise 2014 platform takes precedence over the address-book flag. A
                // direct connection is made only when neither applies, through the admin domain
                // path if it is set, otherwise by domain and tree name.
                if (_configuration.MigrationPlatform == MigrationPlatformExport.GroupWise2014) {
                    groupWiseUsers = groupWise.GetGroupWise2014UserList(_configuration, true);
                }
                else if (_configuration.GroupWiseUsersFromSystemAddressBook) {
                    groupWiseUsers = groupWise.GetGroupWiseUserListAddressBook(_configuration, null);
                }
                else {
                    if (!string.IsNullOrEmpty(_configuration.GroupwiseAdminDomainPath))
                        groupWise.Connect(_configuration.GroupwiseAdminDomainPath);
                    else groupWise.ConnectByDN(_configuration.GroupWiseDomain, _configuration.GroupWiseTreeName);

                    groupWiseUsers = groupWise.GetGroupWiseUserList(true);
                }
                _token.ThrowIfCancellationRequested();

                // The set ignores case, so export names such as "UserA" and "usera" count as one
                // user.
                result.Users = new HashSet<String>(groupWiseUsers
                    .ConvertAll(g => GroupWiseUser.ToUserConfiguration(_configuration, g))
                    .ToList()
                    .Select(g => g.ExportName), StringComparer.OrdinalIgnoreCase);

                // Reports the user count before the group lookup starts; the later call repeats it
                // together with the group count.
                FireItemsObtainedEvent((long)result.Users.Count, (long)result.Groups.Count);

                var groups = GetGroups();
                _token.ThrowIfCancellationRequested();
                // Each group maps to an empty member set, since only group names are counted.
                // Groups whose export names differ only by case count once.
                result.Groups = groups.Select(g => g.ExportName).Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(n => n, n => new HashSet<string>(), StringComparer.OrdinalIgnoreCase);

                FireItemsObtainedEvent((long)result.Users.Count, (long)result.Groups.Count);

                return result;
            }
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems) {
            // The success message carries only the domain and the user count; groups do not appear
            // in it.
            return String.Format(MigrationReadinessTests.SourceData_Success, domainItems.Domain, domainItems.Users.Count);
        }

        /// <summary>
        /// Returns an empty list when the factory gives no helper for this platform combination.
        /// Otherwise it wraps each group in a UserConfiguration; any failure is logged and
        /// rethrown, so ObtainDomainItems fails too.
        /// </summary>
        private List<UserConfiguration> GetGroups() {
            _logger.Debug("Getting groups...");
            var result = new List<UserConfiguration>();

            var helper = _groupExporterHelperFactory.BuildGroupsExporterHelper(_configuration);

            if (helper != null) {
                try {
                    result = helper.GetGroups()
                    .Select(g => new UserConfiguration(_configuration, g))
                    .ToList();
                    _logger.Debug("Found {ResultCount} groups", result.Count);
                }
                catch (Exception ex) {
                    _logger.Error(ex, "Unable to get user list");
                    throw;
                }
            }
            else {
                _logger.Debug("Groups not supported for current combination of source/destination platforms");
            }

            return result;
        }

        /// <summary>
        /// Sends errors reported by the base class to this collector's own logger.
        /// </summary>
        protected override void LogError(Exception ex, string message) {
            _logger.Error(ex, message);
        }
        
    }

}
