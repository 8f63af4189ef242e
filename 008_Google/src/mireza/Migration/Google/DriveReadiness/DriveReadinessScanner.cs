/*
 * Checks whether a Google-to-Google Drive migration is ready by comparing the users, groups and
 * group members of the source and destination domains against each other and against the
 * configured user list, address replacements and Drive settings. Init must run first: it builds
 * the two admin services and the results folder path. Then GetExportDomainItems and
 * GetImportDomainItems load the user sets and group-to-member maps that most Check methods read.
 * Each Check method returns a message and a status, ORs a flag into Warnings when it finds a
 * problem, and for list checks writes the offending entries to a CSV file under ResultsPath.
 * PostScan then stores the date, the warnings and the results path per import domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using CsvHelper;
using CsvHelper.Configuration;
using Pri.LongPath;
using NLog;
using Localization = PoweredBy.Localization;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

namespace mireza.Migration.Google.DriveReadiness
{
    /// <summary>
    /// Holds the state of one readiness scan; the collections are filled by the two Get…DomainItems
    /// calls and are null until then, so any check that reads them needs those calls to have run
    /// first.
    /// </summary>
    public class DriveReadinessScanner
    {
        /// <summary>
        /// One logger shared by all instances; used here only to trace group scanning.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger(nameof(DriveReadinessScanner));

        private readonly Core.Configuration config;
        private readonly GoogleServiceFactory serviceFactory;
        /// <summary>
        /// Every CSV field is quoted, and the invariant culture keeps the output the same whatever
        /// the machine's regional settings.
        /// </summary>
        private readonly CsvConfiguration csvConfig = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture) {ShouldQuote = (field, context) => true};
        /// <summary>
        /// Built in Init: source reads the export domain and destination reads the import domain.
        /// </summary>
        private GoogleAdminService source;
        private GoogleAdminService destination;
        /// <summary>
        /// Source and destination user addresses, compared ignoring case because GetItems builds
        /// them with OrdinalIgnoreCase.
        /// </summary>
        private HashSet<string> exportUsers;
        private HashSet<string> importUsers;
        /// <summary>
        /// Group address mapped to the set of member ids, with both keys and members compared
        /// ignoring case.
        /// </summary>
        private Dictionary<string, HashSet<string>> exportGroups;
        private Dictionary<string, HashSet<string>> importGroups;
        /// <summary>
        /// Filled from GetItems' userCount, which is the running total of member entries across all
        /// scanned groups, not the number of users.
        /// </summary>
        private long exportUserCount;
        private long importUserCount;
        /// <summary>
        /// These four counts are the sizes of the loaded collections and are used as the
        /// denominators in check messages.
        /// </summary>
        private long SourceUserCount
        {
            get { return this.exportUsers.Count; }
        }
        private long DestinationUserCount
        {
            get { return this.importUsers.Count; }
        }
        private long SourceGroupCount
        {
            get { return this.exportGroups.Count; }
        }
        private long DestinationGroupCount
        {
            get { return this.importGroups.Count; }
        }

        /// <summary>
        /// Folder for the issue files; it is fixed once in Init, so every file from one scan lands
        /// in the same folder.
        /// </summary>
        public string ResultsPath { get; private set; }
        /// <summary>
        /// Flag set built up by AddWarning as checks run; it starts at None and is persisted by
        /// PostScan.
        /// </summary>
        public DriveReadinessWarning Warnings { get; private set; }

        public DriveReadinessScanner(Core.Configuration configuration)
        {
            this.config = configuration;
            this.serviceFactory = new GoogleServiceFactory(configuration);
            this.Warnings = DriveReadinessWarning.None;
        }

        /// <summary>
        /// Cache is cleared first so address replacements loaded for an earlier scan or
        /// configuration are not reused by this scan's DomainReplacer calls.
        /// </summary>
        public void Init()
        {
            DomainReplacer.ClearCache();
            this.source = new GoogleAdminService(this.config, this.config.ExportDomain,
                this.config.GoogleExportAdminName, true);
            this.destination = new GoogleAdminService(this.config, this.config.ImportDomain,
                this.config.GMailAdminName, false);
            // The folder is named from the application name and the current UTC time, so each call
            // to Init points to a new folder.
            this.ResultsPath = this.config.StorageContext.GetDriveScanResultsFolder(this.config.ApplicationName,
                DateTime.UtcNow);
        }

        /// <summary>
        /// Call after all checks, since it stores Warnings as they stand at that moment; each value
        /// is keyed by the import domain.
        /// </summary>
        public void PostScan()
        {
            RegistryHelper.SetDriveScanCompleteDate(DateTime.UtcNow, this.config.ImportDomain);
            RegistryHelper.SetDriveScanRan(true, this.config.ImportDomain);
            RegistryHelper.SetDriveScanWarnings(this.Warnings, this.config.ImportDomain);
            RegistryHelper.SetDriveScanResultsPath(this.ResultsPath, this.config.ImportDomain);
        }

        /// <summary>
        /// Loads the source domain's users and groups into exportUsers and exportGroups and reports
        /// the counts through message.
        /// </summary>
        public void GetExportDomainItems(UsersObtainedHandler handler, CancellationToken token, out string message)
        {
            GetItems(this.source, handler, out this.exportUsers, out this.exportGroups, ref this.exportUserCount,
                token);
            message = string.Format(Localization.DriveReadinessTests.SourceData_Success, this.config.ExportDomain,
                this.exportUsers.Count, this.exportGroups.Count, this.exportUserCount);
        }

        /// <summary>
        /// Mirror of GetExportDomainItems for the destination domain, filling importUsers,
        /// importGroups and importUserCount.
        /// </summary>
        public void GetImportDomainItems(UsersObtainedHandler handler, CancellationToken token, out string message)
        {
            GetItems(this.destination, handler, out this.importUsers, out this.importGroups, ref this.importUserCount,
                token);
            message = string.Format(Localization.DriveReadinessTests.DestinationData_Success, this.config.ImportDomain,
                this.importUsers.Count, this.importGroups.Count, this.importUserCount);
        }

        /// <summary>
        /// Builds a case-insensitive user set from the service's user list, then fetches the
        /// members of every group with up to three groups in flight at once. The handler gets
        /// progress callbacks both from the service calls and from the member loop. On cancellation
        /// the groups scanned so far are kept and the method returns normally. Other failures,
        /// except groups the API reports as not found, propagate out of Parallel.ForEach.
        /// </summary>
        private static void GetItems(GoogleAdminService service, UsersObtainedHandler handler, out HashSet<string> users,
            out Dictionary<string, HashSet<string>> groups, ref long userCount, CancellationToken token)
        {
            // Only OriginalEmail is kept; repeats that differ only in case collapse into one
            // entry.
            users = new HashSet<string>(service
                    .GetUserList(token, handler).Select(e => e.OriginalEmail), StringComparer.OrdinalIgnoreCase);
            // Shared by the parallel workers, so every write to it happens inside the lock below.
            var groupMembers = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            long count = 0;
            // Guards count, the handler call and groupMembers, none of which can be written safely
            // from several threads at once.
            object countLock = new object();
            if (token.IsCancellationRequested)
            {
                groups = groupMembers;
            }
            // Three parallel workers limit the number of concurrent member requests; the token
            // lets Parallel.ForEach stop starting new groups once cancellation is requested.
            var po = new ParallelOptions {MaxDegreeOfParallelism = 3, CancellationToken = token};
            try
            {
                Parallel.ForEach(service.GetGroups(null, token, handler, false).Select(e => e.Email), po, ge =>
                {
                    try
                    {
                        Log.Trace("Scanning Members of Group " + ge);
                        // The network call stays outside the lock so the three workers can fetch
                        // members at the same time.
                        List<InternalSystemGroupMember> members = service.GetGroupMembers(ge, token);
                        lock (countLock)
                        {
                            count += members.Count;
                            // Only the last argument carries data here: the running total of
                            // members seen so far, for example 12 after groups with 5 and 7
                            // members.
                            handler?.Invoke(string.Empty, -1, -1, count);
                            // Dictionary.Add throws if the same group address, ignoring case, was
                            // already added.
                            groupMembers.Add(ge,
                                new HashSet<string>(members.Select(e => e.MemberId), StringComparer.OrdinalIgnoreCase));
                        }
                    }
                    catch (Exception ex)
                    {
                        //ignore not found groups
                        if (!ex.Message.Contains("notFound"))
                        {
                            // Anything other than a not-found error is rethrown; Parallel.ForEach
                            // wraps it in an AggregateException, which the catch below does not
                            // handle.
                            throw;
                        }
                    }
                    // Checked after each group so a cancelled scan stops at the next group
                    // boundary instead of running through the list.
                    po.CancellationToken.ThrowIfCancellationRequested();
                });
            }
            catch (OperationCanceledException)
            {
                //eat
            }
            // On a cancelled scan these hold only the groups completed before the stop.
            userCount = count;
            groups = groupMembers;
        }

        /// <summary>
        /// Asks Drive's About resource, as the export or import admin, for the domain sharing
        /// policy; only the values allowed and allowedWithWarning count as success, and any other
        /// value gives a Warning and sets the DriveSharing flag.
        /// </summary>
        public bool CheckDriveSharing(bool export, out string message, out TestStatus status)
        {
            string userId = export ? this.config.GoogleExportAdminName : this.config.GMailAdminName;
            // ExecuteWithRetry uses the configuration's retry settings.
            var about = this.serviceFactory.Drive(userId, export).About.Get().ExecuteWithRetry(this.config);
            var result = about.DomainSharingPolicy.Equals("allowed") ||
                         about.DomainSharingPolicy.Equals("allowedWithWarning");
            message = result
                ? Localization.DriveReadinessTests.ExternalSharing_Success
                : Localization.DriveReadinessTests.ExternalSharing_Warning;
            status = result ? TestStatus.Success : TestStatus.Warning;
            if (!result)
            {
                this.AddWarning(DriveReadinessWarning.DriveSharing);
            }
            return result;
        }

        /// <summary>
        /// Warnings is a flag set: the first warning replaces None, and later ones are ORed in, so
        /// every check's flag is kept.
        /// </summary>
        private void AddWarning(DriveReadinessWarning warning)
        {
            if (this.Warnings == DriveReadinessWarning.None)
            {
                this.Warnings = warning;
            }
            else
            {
                this.Warnings = this.Warnings | warning;
            }
        }

        /// <summary>
        /// Reports source domain users that have no entry in the configured user list, matched by
        /// export address and ignoring case.
        /// </summary>
        public bool CheckUserList(out string message, out TestStatus status)
        {
            var issues = new List<DriveReadinessEntry>();
            var userIds = this.config.UserConfigurations.Select(e => e.GetEmail(this.config, Direction.Export));
            // Except returns distinct users, so each missing user is reported once; for example,
            // source users a, b and c with list entries a and c give one issue, for b.
            var missing = this.exportUsers.Except(userIds, StringComparer.OrdinalIgnoreCase);
            foreach (var user in missing)
            {
                issues.Add(new DriveReadinessEntry
                {
                    Id = user,
                    IssueType = DriveReadinessIssueType.MissingUserListEntry,
                    ItemType = DriveReadinessItemType.User,
                    Severity = DriveReadinessSeverity.Warning,
                    Description = string.Format(Localization.DriveReadinessTests.UserListCheck_Missing, user)
                });
            }
            var success = issues.Count == 0;
            message = success
                ? Localization.DriveReadinessTests.UserListCheck_Success
                : string.Format(Localization.DriveReadinessTests.UserListCheck_Warning, issues.Count,
                    this.SourceUserCount);
            status = success ? TestStatus.Success : TestStatus.Warning;
            if (!success)
            {
                this.AddWarning(DriveReadinessWarning.InvalidUsers);
                this.SaveItems("MissingUserListUsers.txt", issues);
            }
            return success;
        }

        /// <summary>
        /// Flags user-list entries whose export and import addresses are the same, ignoring case;
        /// each becomes an Error-severity entry, but the test status is still Warning.
        /// </summary>
        public bool CheckSameUserMigration(out string message, out TestStatus status)
        {
            var issues = new List<DriveReadinessEntry>();
            foreach (var user in this.config.UserConfigurations)
            {
                var sourceUser = user.GetEmail(this.config, Direction.Export);
                var destinationUser = user.GetEmail(this.config, Direction.Import);
                if (sourceUser.Equals(destinationUser, StringComparison.OrdinalIgnoreCase))
                {
                    issues.Add(new DriveReadinessEntry
                    {
                        Id = destinationUser,
                        IssueType = DriveReadinessIssueType.SameUserMigration,
                        ItemType = DriveReadinessItemType.User,
                        Severity = DriveReadinessSeverity.Error,
                        Description =
                            string.Format(Localization.DriveReadinessTests.UserCheckSameUser_Item, user)
                    });
                }
            }
            var success = issues.Count == 0;
            message = success
                ? Localization.DriveReadinessTests.UserCheckSameUser_Success
                : Localization.DriveReadinessTests.UserCheckSameUser_Failed;
            status = success ? TestStatus.Success : TestStatus.Warning;
            if (!success)
            {
                this.AddWarning(DriveReadinessWarning.SameUserMigratedToSelf);
                this.SaveItems("MigrateUserToSelf.txt", issues);
            }
            return success;
        }

        /// <summary>
        /// The reverse of CheckUserList: user-list import addresses that do not exist as users in
        /// the destination domain.
        /// </summary>
        public bool CheckExtraUserListEntries(out string message, out TestStatus status)
        {
            var issues = new List<DriveReadinessEntry>();
            // Each address is compared with importUsers ignoring case, and repeated list entries
            // are reported once.
            var missing = this.config.UserConfigurations.Select(e => e.GetEmail(this.config, Direction.Import))
                .Except(this.importUsers, StringComparer.OrdinalIgnoreCase);
            foreach (var user in missing)
            {
                issues.Add(new DriveReadinessEntry
                {
                    Id = user,
                    IssueType = DriveReadinessIssueType.ExtraUserListEntry,
                    ItemType = DriveReadinessItemType.User,
                    Severity = DriveReadinessSeverity.Warning,
                    Description = string.Format(Localization.DriveReadinessTests.UserListExtraCheck_Missing, user)
                });
            }
            var success = issues.Count == 0;
            message = success
                ? Localization.DriveReadinessTests.UserListExtraCheck_Success
                : string.Format(Localization.DriveReadinessTests.UserListExtraCheck_Warning, issues.Count);
            status = success ? TestStatus.Success : TestStatus.Warning;
            if (!success)
            {
                this.AddWarning(DriveReadinessWarning.InvalidExtraUsers);
                // Written to a separate file so it does not overwrite the output of CheckUserList.
                this.SaveItems("MissingUserListUsers2.txt", issues);
            }
            return success;
        }

        /// <summary>
        /// For each source user, applies the address replacement rules and checks that the
        /// resulting address exists in the destination domain.
        /// </summary>
        public bool CheckUsers(out string message, out TestStatus status)
        {
            var issues = new List<DriveReadinessEntry>();

            foreach(var user in this.exportUsers)
            {
                // The copy is needed because ReplaceDomainAddreses rewrites its argument by ref,
                // and user itself is the foreach variable, which cannot be passed by ref.
                var destinationUser = user;
                DomainReplacer.ReplaceDomainAddreses(ref destinationUser, DomainReplacementType.User, this.config);
                // importUsers ignores case, so a mapped address differing only in case still
                // counts as a match.
                if (!this.importUsers.Contains(destinationUser))
                {
                    issues.Add(new DriveReadinessEntry
                    {
                        Id = user,
                        IssueType = DriveReadinessIssueType.NoMatchingUser,
                        ItemType = DriveReadinessItemType.User,
                        Severity = DriveReadinessSeverity.Error,
                        Description =
                            string.Format(Localization.DriveReadinessTests.UserCheck_Missing, user,
                                destinationUser)
                    });
                }
            }
            var success = issues.Count == 0;
            message = success
                ? Localization.DriveReadinessTests.UserCheck_Success
                : string.Format(Localization.DriveReadinessTests.UserCheck_Warning, issues.Count,
                    this.SourceUserCount);
            status = success ? TestStatus.Success : TestStatus.Warning;
            if (!success)
            {
                this.AddWarning(DriveReadinessWarning.NoMatchingUsers);

                this.SaveItems("MissingMatchingUsers.txt", issues);
            }
            return success;
        }

        /// <summary>
        /// Same approach as CheckUsers but for group addresses: each source group is mapped by the
        /// replacement rules and looked up among the destination groups.
        /// </summary>
        public bool CheckGroups(out string message, out TestStatus status)
        {
            var issues = new List<DriveReadinessEntry>();

            foreach(var group in this.exportGroups.Keys)
            {
                var destinationGroup = group;
                // Group addresses go through the same User replacement type as user addresses.
                DomainReplacer.ReplaceDomainAddreses(ref destinationGroup, DomainReplacementType.User, this.config);
                if (!this.importGroups.ContainsKey(destinationGroup))
                {
                    issues.Add(new DriveReadinessEntry
                    {
                        Id = group,
                        IssueType = DriveReadinessIssueType.NoMatchingGroup,
                        ItemType = DriveReadinessItemType.Group,
                        Severity = DriveReadinessSeverity.Error,
                        Description =
                            string.Format(Localization.DriveReadinessTests.GroupCheck_Missing, group,
                                destinationGroup)
                    });
                }
            }
            var success = issues.Count == 0;
            message = success
                ? Localization.DriveReadinessTests.GroupCheck_Success
                : string.Format(Localization.DriveReadinessTests.GroupCheck_Warning, issues.Count,
                    this.SourceGroupCount);
            status = success ? TestStatus.Success : TestStatus.Warning;
            if (!success)
            {
                this.AddWarning(DriveReadinessWarning.NoMatchingGroups);
                this.SaveItems("MissingMatchingGroups.txt", issues);
            }
            return success;
        }

        /// <summary>
        /// Checks the address replacement rules against the loaded source users and groups. With no
        /// file configured, it succeeds at once. With a file path that does not exist, it fails.
        /// Otherwise it lists every source user, source group, and the export domain itself that
        /// has no key in the replacements table.
        /// </summary>
        public bool CheckDomainReplacements(out string message, out TestStatus status)
        {
            if (!string.IsNullOrEmpty(this.config.DomainReplacementsFile))
            {
                // An absent file is a hard failure with its own message, and the method returns
                // before any table is loaded.
                if (!File.Exists(this.config.DomainReplacementsFile))
                {
                    message = string.Format(Localization.DriveReadinessTests.AddressReplacementsCheck_FailedFile,
                        this.config.DomainReplacementsFile);
                    status = TestStatus.Failed;
                    this.AddWarning(DriveReadinessWarning.AddressReplacementsError);
                    return false;
                }
            }
            else
            {
                // With no replacements file configured, there is nothing to verify, so the check
                // passes.
                message = CheckDomainReplacementsSuccess(out status);
                return true;
            }
            var issues = new List<DriveReadinessEntry>();
            var replacements = DomainReplacer.GetDomainReplacementsTable(this.config);
            // A null table adds no issues, so the check ends as a success.
            if (replacements != null)
            {
                // Enumerable.Except with no comparer matches keys with the default, case-sensitive
                // string comparer, even though exportUsers itself ignores case.
                var unprocessedUsers = this.exportUsers.Except(replacements.Keys);
                foreach (var user in unprocessedUsers)
                {
                    issues.Add(new DriveReadinessEntry
                    {
                        Id = user,
                        IssueType = DriveReadinessIssueType.MissingAddressReplacement,
                        ItemType = DriveReadinessItemType.User,
                        Severity = DriveReadinessSeverity.Warning,
                        Description = "Source user address: " + user + " missing in Replacements file"
                    });
                }
                var unprocessedGroups = this.exportGroups.Keys.Except(replacements.Keys);
                foreach (var group in unprocessedGroups)
                {
                    issues.Add(new DriveReadinessEntry
                    {
                        Id = group,
                        IssueType = DriveReadinessIssueType.MissingAddressReplacement,
                        ItemType = DriveReadinessItemType.Group,
                        Severity = DriveReadinessSeverity.Warning,
                        Description = "Source group address: " + group + " missing in Replacements file"
                    });
                }
                // The export domain needs a key of its own in the table, separate from the
                // per-address entries.
                var unprocessedDomain = (!replacements.Keys.Contains(this.config.ExportDomain));
                if (unprocessedDomain)
                {
                    issues.Add(new DriveReadinessEntry
                    {
                        Id = this.config.ExportDomain,
                        IssueType = DriveReadinessIssueType.MissingAddressReplacement,
                        ItemType = DriveReadinessItemType.Domain,
                        Severity = DriveReadinessSeverity.Warning,
                        Description =
                            "Source domain address: " + this.config.ExportDomain +
                            " missing in Replacements file"
                    });
                }
            }

            var success = issues.Count == 0;
            // The failure path chooses its status and warning from settings in
            // CheckDomainReplacementsError; this method adds no flag itself.
            message = success
                ? CheckDomainReplacementsSuccess(out status)
                : CheckDomainReplacementsError(issues.Count, out status);
            if (!success)
            {
                this.SaveItems("MissingReplacementRules.txt", issues);
            }
            return success;
        }

        private static string CheckDomainReplacementsSuccess(out TestStatus r)
        {
            r = TestStatus.Success;
            return Localization.DriveReadinessTests.AddressReplacementsCheck_Success;
        }

        /// <summary>
        /// Picks the outcome for missing replacement rules in priority order. CSV-only replacements
        /// give Failed. Otherwise, a LeaveOriginal non-match behaviour gives Warning. Any other
        /// behaviour gives Info. Only the first two add the AddressReplacementsError flag; for
        /// example, with CSV-only on and LeaveOriginal set, the result is still Failed.
        /// </summary>
        private string CheckDomainReplacementsError(long invalidEntries, out TestStatus r)
        {
            if (this.config.DomainReplacementsFromCsvOnly)
            {
                r = TestStatus.Failed;
                this.AddWarning(DriveReadinessWarning.AddressReplacementsError);
                return string.Format(Localization.DriveReadinessTests.AddressReplacementsCsvOnly_Failed,
                    invalidEntries);
            }
            if (this.config.NonMatchedAddressReplacementBehaviour ==
                NonMatchedAddressReplacementBehaviour.LeaveOriginal)
            {
                r = TestStatus.Warning;
                this.AddWarning(DriveReadinessWarning.AddressReplacementsError);
                return
                    string.Format(Localization.DriveReadinessTests.AddressReplacementsLeaveOriginal_Warning,
                        invalidEntries);
            }
            r = TestStatus.Info;
            return string.Format(Localization.DriveReadinessTests.AddressReplacementsCheck_Info, invalidEntries);
        }

        /// <summary>
        /// For every source group that maps to an existing destination group, checks that each
        /// source member, after address replacement, is a member of that destination group. Groups
        /// with no destination match are skipped here, because CheckGroups reports them.
        /// </summary>
        public bool CheckGroupMembership(out string message, out TestStatus status)
        {

            var issues = new List<DriveReadinessEntry>();
            // count is the number of groups compared and wrongCount is how many of them had at
            // least one missing member, while issues holds one entry per missing member. For
            // example, two matched groups, one missing three members, give count 2, wrongCount 1
            // and three issues.
            long count = 0;
            long wrongCount = 0;
            foreach(var group in this.exportGroups.Keys)
            {
                var destinationGroup = group;
                DomainReplacer.ReplaceDomainAddreses(ref destinationGroup, DomainReplacementType.User, this.config);
                if (this.importGroups.ContainsKey(destinationGroup))
                {
                    bool match = true;
                    foreach (var member in this.exportGroups[group])
                    {
                        var destinationUser = member;
                        DomainReplacer.ReplaceDomainAddreses(ref destinationUser, DomainReplacementType.User,
                            this.config);
                        // The destination member set ignores case, as built in GetItems.
                        if (!this.importGroups[destinationGroup].Contains(destinationUser))
                        {
                            match = false;
                            issues.Add(new DriveReadinessEntry
                            {
                                Id = member,
                                GroupId = group,
                                IssueType = DriveReadinessIssueType.MissingGroupMember,
                                ItemType = DriveReadinessItemType.GroupMember,
                                Severity = DriveReadinessSeverity.Error,
                                Description =
                                    string.Format(Localization.DriveReadinessTests.GroupMemberCheck_Missing, member,
                                        destinationGroup, destinationUser)
                            });
                        }
                    }
                    count++;
                    if (!match)
                    {
                        wrongCount++;
                    }
                }
            }
            var success = issues.Count == 0;
            // Both messages report the matched groups against all source groups; the warning also
            // gives the number of mismatched groups and of missing members.
            message = success
                ? string.Format(Localization.DriveReadinessTests.GroupMemberCheck_Success,
                    count, this.SourceGroupCount)
                : string.Format(Localization.DriveReadinessTests.GroupMemberCheck_Warning,
                    count, this.SourceGroupCount, wrongCount, issues.Count);
            status = success ? TestStatus.Success : TestStatus.Warning;
            if (!success)
            {
                this.AddWarning(DriveReadinessWarning.MissingGroupMembers);

                this.SaveItems("MissingMatchingGroupMembers.txt", issues);
            }
            return success;
        }

        /// <summary>
        /// Setting checks like this one read only configuration, not the loaded domain data. Not
        /// migrating all Drive items gives a Warning and a flag; migrating them gives Info.
        /// </summary>
        public void CheckGoogleMigrateAllDriveItems(out string message, out TestStatus status)
        {
            if (!this.config.GoogleMigrateAllDriveItems)
            {
                status = TestStatus.Warning;
                message = Localization.DriveReadinessTests.SettingAllDriveItems_Warning;
                this.AddWarning(DriveReadinessWarning.NotMigratingAllDriveItems);
            }
            else
            {
                status = TestStatus.Info;
                message = Localization.DriveReadinessTests.SettingAllDriveItems_Info;
            }
        }

        /// <summary>
        /// Having both listed-user items and non-owned folder contents enabled is reported as
        /// Failed; any other combination passes.
        /// </summary>
        public void CheckConflictedMigrationSettings(out string message, out TestStatus status)
        {
            if (this.config.GoogleMigrateItemsFromListedUsers &&
                this.config.GoogleMigrateNonOwnedFolderContents)
            {
                status = TestStatus.Failed;
                message = Localization.DriveReadinessTests.SettingConflictedItems_Error;
                this.AddWarning(DriveReadinessWarning.BothConflictedDriveItemsMigrationSettings);
            }
            else
            {
                status = TestStatus.Success;
                message = Localization.DriveReadinessTests.SettingConflictedItems_Info;
            }
        }

        /// <summary>
        /// Enabling this setting gives a Warning and sets its flag, even when the conflict check
        /// above has already failed on it.
        /// </summary>
        public void CheckGoogleMigrateItemsFromListedUsers(out string message, out TestStatus status)
        {
            if (this.config.GoogleMigrateItemsFromListedUsers)
            {
                status = TestStatus.Warning;
                message = Localization.DriveReadinessTests
                    .SettingGoogleMigrateItemsFromListedUsers_Warning;
                this.AddWarning(DriveReadinessWarning.MigrateItemsFromListedUsersRun);
            }
            else
            {
                status = TestStatus.Info;
                message = Localization.DriveReadinessTests.SettingGoogleMigrateItemsFromListedUsers_Info;
            }
        }

        /// <summary>
        /// Enabling this setting gives a Warning and sets its flag; leaving it off gives Info.
        /// </summary>
        public void CheckGoogleMigrateNonOwnedFolderContents(out string message, out TestStatus status)
        {
            if (this.config.GoogleMigrateNonOwnedFolderContents)
            {
                status = TestStatus.Warning;
                message = Localization.DriveReadinessTests
                    .SettingGoogleMigrateNonOwnedFolderContents_Warning;
                this.AddWarning(DriveReadinessWarning.MigrateNonOwnedFolderContentsRun);
            }
            else
            {
                status = TestStatus.Info;
                message = Localization.DriveReadinessTests.SettingGoogleMigrateNonOwnedFolderContents_Info;
            }
        }

        /// <summary>
        /// Allowing an alternate user for import gives a Warning and the AllowAlternateUser flag.
        /// </summary>
        public void CheckImportGoogleAllowAlternateUser(out string message, out TestStatus status)
        {
            if (this.config.ImportGoogleAllowAlternateUser)
            {
                status = TestStatus.Warning;
                message = Localization.DriveReadinessTests.SettingAllowAlternateOwnership_Warning;
                this.AddWarning(DriveReadinessWarning.AllowAlternateUser);

            }
            else
            {
                status = TestStatus.Info;
                message =
                    Localization.DriveReadinessTests.SettingAllowAlternateOwnership_Info;
            }
        }

        /// <summary>
        /// Delta migration enabled gives Info; disabled gives a Warning status, but this branch
        /// adds nothing to Warnings.
        /// </summary>
        public void CheckDocumentsEnableDeltaDriveMigration(out string message, out TestStatus status)
        {
            if (this.config.DocumentsEnableDeltaDriveMigration)
            {
                status = TestStatus.Info;
                message = Localization.DriveReadinessTests.SettingDeltaMigration_Info;
                this.AddWarning(DriveReadinessWarning.None);

            }
            else
            {
                status = TestStatus.Warning;
                message = Localization.DriveReadinessTests.SettingDeltaMigration_Warning;
            }
        }

        /// <summary>
        /// Writes issues as a quoted CSV with a header row to filename inside ResultsPath, creating
        /// the folder when needed and overwriting any earlier file of the same name. Callers call
        /// it only when there is at least one issue.
        /// </summary>
        private void SaveItems(string filename, List<DriveReadinessEntry> issues)
        {
            if (!System.IO.Directory.Exists(this.ResultsPath))
            {
                System.IO.Directory.CreateDirectory(this.ResultsPath);
            }
            using (var stream = new System.IO.StreamWriter(Path.Combine(this.ResultsPath,
                filename), false))
            {
                using (var write = new CsvWriter(stream, this.csvConfig))
                {
                    // The header comes from DriveReadinessEntry's members; NextRecord ends the
                    // header row so the first record starts on a new line.
                    write.WriteHeader<DriveReadinessEntry>();
                    write.NextRecord();
                    write.WriteRecords(issues);
                }
            }
        }
  
    }
}
