/*
 * Collects the users, groups and group members of a Google domain through GoogleAdminService for
 * the migration readiness check. The constructor picks the export or the import domain and admin
 * name by platform type. ObtainDomainItems reads all users, then enumerates groups and fetches
 * each group's members on up to three parallel workers. The workers fill one shared dictionary and
 * a running member total, both guarded by a single lock. Progress goes through UsersObtained to
 * FireItemsObtainedEvent, and FormatResultMessage renders the domain, user, group and member
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using NLog;
using PoweredBy.Localization;

namespace mireza.Migration.Google.DomainItems
{
    public class GoogleDomainItemsCollector : BaseDomainItemsCollector
    {
        private static readonly ILogger _logger = LogManager.GetLogger(nameof(GoogleDomainItemsCollector));

        private readonly GoogleAdminService _googleAdminService;
        private readonly PlatformType _platformType;
        /// <summary>
        /// Holds the import domain when the platform is the destination. ReadDomain returns it as
        /// the result's domain.
        /// </summary>
        private readonly string _exportDomain;

        public GoogleDomainItemsCollector(Configuration configuration, PlatformType platformType,
            CancellationToken token)
            : base(configuration, token)
        {
            _platformType = platformType;
            if (platformType == PlatformType.Source)
            {
                _googleAdminService =
                    new GoogleAdminService(_configuration, _configuration.ExportDomain,
                        _configuration.GoogleExportAdminName, true);

                _exportDomain = _configuration.ExportDomain;
            }
            else
            {
                _googleAdminService =
                    new GoogleAdminService(_configuration, _configuration.ImportDomain,
                        _configuration.GMailAdminName, false);
                _exportDomain = _configuration.ImportDomain;
            }
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            // User emails are kept case-insensitively, so addresses that differ only in case count
            // once.
            DomainItemsResult domainItems = new DomainItemsResult(ReadDomain())
            {
                Users =
                    new HashSet<string>(
                        _googleAdminService.GetUserList(_token, UsersObtained, string.Empty)
                            .Select(x => x.OriginalEmail), StringComparer.OrdinalIgnoreCase
                    ),
            };

            _token.ThrowIfCancellationRequested();

            Dictionary<string, HashSet<string>> groups = new Dictionary<string, HashSet<string>>(
                                                   StringComparer.OrdinalIgnoreCase);
            long memberCount = 0;
            // Local lock object shared by all parallel workers. It guards both memberCount and
            // groups, since a Dictionary and a long increment are not thread safe on their own.
            object _syncObject = new();
            if (_token.IsCancellationRequested)
            {
                domainItems.Groups = groups;
            }

            // At most three groups have their members fetched at once. The token lets
            // Parallel.ForEach stop starting new groups when cancellation is requested.
            ParallelOptions parallelOptions = new()
            {
                MaxDegreeOfParallelism = 3,
                CancellationToken = _token
            };

            try
            {
                Parallel.ForEach(
                _googleAdminService
                .GetGroups(string.Empty, _token, UsersObtained)
                .Select(x => x.Email), parallelOptions, g =>
                {
                    try
                    {
                        _logger.Trace("Reading Group Members of ", g);

                        List<mireza.Migration.Core.InternalSystemGroupMember> member
                        = _googleAdminService.GetGroupMembers(g, _token);

                        // Always lock readers/writers when updating the Groups dictionary.
                        lock (_syncObject)
                        {
                            memberCount += member.Count;
                            // Passes -1 for the item count and page number plus the running member
                            // total. For example, groups of 4 and 6 members report 4 and then 10,
                            // in completion order.
                            UsersObtained(string.Empty, -1, -1, memberCount);
                        }

                        lock (_syncObject)
                        {
                            // Keys compare ignoring case, and Add throws if an equal group email
                            // is already present.
                            groups.Add(g, new(member.Select(x => x.MemberId),
                                StringComparer.OrdinalIgnoreCase));
                        }
                    }
                    catch (Exception ex) when (ex.Message.Contains("Member doesn't exist"))
                    {
                    }
                    // Checked after each group so a cancelled run stops between groups. A group
                    // whose lookup fails with "Member doesn't exist" is skipped: it is absent from
                    // groups and its members are not counted.
                    parallelOptions.CancellationToken.ThrowIfCancellationRequested();
                });
            }
            catch (OperationCanceledException)
            {
                // Cancellation reaches the caller unchanged; other worker failures come out of
                // Parallel.ForEach as an AggregateException.
                throw;
            }

            // Both values are set only after every group has been processed, so they cover all
            // groups read successfully.
            domainItems.GroupMembersCount = memberCount;
            domainItems.Groups = groups;

            return domainItems;
        }

        /// <summary>
        /// Relays the scan progress event
        /// </summary>
        private void UsersObtained(string user, long itemCount, long pageNumber, long memberCount)
        {
            // The user argument is dropped; only the counts go on to listeners.
            FireItemsObtainedEvent(itemCount, pageNumber, memberCount);
        }

        private string ReadDomain()
        {
            return _exportDomain;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            string successMessage;
            if (_platformType == PlatformType.Source)
            {
                successMessage = MigrationReadinessTests.Google_SourceData_Success;
            }
            else
            {
                successMessage = MigrationReadinessTests.Google_DestinationData_Success;
            }
            // The placeholders receive, in order, the domain, user count, group count and member
            // total.
            return string.Format(successMessage, new object[] {
                    domainItems.Domain, domainItems.Users.Count, domainItems.Groups.Count,
                    domainItems.GroupMembersCount
                });
        }

        protected override void LogError(Exception ex, string message)
        {
            _logger.Error(ex, message);
        }
    }
}
