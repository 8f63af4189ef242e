/*
 * Runs readiness checks ahead of a Google Drive migration, and each check returns a fresh
 * BaseValidateResult whose Success, Status, Message and Warnings describe the outcome. Two checks
 * read the Drive domain sharing policy through clients built by one GoogleServiceFactory. The
 * other checks compare sets of user, group and member addresses passed in by the caller, either
 * with each other or with the configured user list, and map source addresses to target ones
 * through DomainReplacer. When a list check finds problems, it builds ReadinessEntry records and
 * passes them to the base class's WriteResultsFile under a category, so output is produced only on
 * failure. The methods share no state other than the inherited _configuration and the factory
 * created in the constructor.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.MaaS;
using System.Collections.Generic;
using System.Linq;
using PoweredBy.Localization;

using GoogleData = Google.Apis.Drive.v2.Data;


namespace
         mireza.Migration.Google.DriveReadiness
{
    /// <summary>
    /// Holds the Drive-specific readiness rules; configuration and the results path go to
    /// BaseReadinessRules, which supplies _configuration and WriteResultsFile.
    /// </summary>
    public class DriveReadinessValidationRules : BaseReadinessRules
    {
        /// <summary>
        /// Built once per instance from the same configuration as the base, and shared by both
        /// sharing-policy checks.
        /// </summary>
        private readonly GoogleServiceFactory _serviceFactory;

        public DriveReadinessValidationRules(Core.Configuration configuration, string resultsPath)
            : base(configuration, resultsPath)
        {
            _serviceFactory = new GoogleServiceFactory(configuration);
        }

        /// <summary>
        /// The export flag picks the side to inspect: true asks as GoogleExportAdminName on the
        /// export side, false as GMailAdminName on the import side, in both cases with
        /// DriveReportsAccess permission.
        /// </summary>
        public BaseValidateResult CheckDriveSharing(bool export)
        {
            BaseValidateResult result = new BaseValidateResult();
            string admin = export ? _configuration.GoogleExportAdminName : _configuration.GMailAdminName;

            GoogleData.About about = _serviceFactory.Drive(
                admin,
                export,
                AdminPermissionType.DriveReportsAccess
                ).About.Get().ExecuteWithRetry(_configuration);

            // Ordinal, case-sensitive match against two literal policy values; any other value,
            // for example "notAllowed", gives a warning rather than a failure.
            result.Success = about.DomainSharingPolicy.Equals("allowed")
                || about.DomainSharingPolicy.Equals("allowedwithwarning");

            result.Message = result.Success
                ? MigrationReadinessTests.ExternalSharing_Success
                : MigrationReadinessTests.ExternalSharing_Warning;
            result.Status = result.Success ? TestStatus.Success : TestStatus.Warning;
            if (!result.Success)
            {
                // Warnings is set only on the non-success path, so a passing result keeps whatever
                // the new object holds.
                result.Warnings = MigrationReadinessWarning.DriveSharingDiffers;
            }

            return result;
        }

        /// <summary>
        /// Compares the Drive sharing policy of the target domain with the source's: when the source
        /// lets users share outside the domain and the target does not, the shares to the source
        /// domain are blocked after migration (a warning, never a failure). A policy that cannot be
        /// read gives a warning too.
        /// </summary>
        public BaseValidateResult CheckDriveSharingPolicyMismatch()
        {
            BaseValidateResult result = new BaseValidateResult();
            string targetDomain = _configuration.ImportDomain;
            string sourcePolicy;
            string targetPolicy;
            // Both reads sit in one try, so an exception from either side, including a retry that
            // runs out, becomes an ApiUnavailable warning and is not passed to the caller.
            try
            {
                sourcePolicy = _serviceFactory.Drive(_configuration.GoogleExportAdminName, true, AdminPermissionType.DriveReportsAccess)
                    .About.Get().ExecuteWithRetry(_configuration).DomainSharingPolicy;
                targetPolicy = _serviceFactory.Drive(_configuration.GMailAdminName, false, AdminPermissionType.DriveReportsAccess)
                    .About.Get().ExecuteWithRetry(_configuration).DomainSharingPolicy;
            }
            catch (System.Exception)
            {
                result.Success = false;
                result.Status = TestStatus.Warning;
                result.Message = MigrationReadinessTests.SharingPolicy_ApiUnavailable;
                result.Warnings = MigrationReadinessWarning.DriveSharingDiffers;
                return result;
            }

            // Only the target policy is tested for null or empty here; an empty source policy
            // reaches IsExternalSharingAllowed, counts as not sharing out, and so passes.
            if (string.IsNullOrEmpty(targetPolicy))
            {
                result.Success = false;
                result.Status = TestStatus.Warning;
                result.Message = MigrationReadinessTests.SharingPolicy_NoPolicy;
                result.Warnings = MigrationReadinessWarning.DriveSharingDiffers;
                return result;
            }

            bool sourceSharesOut = IsExternalSharingAllowed(sourcePolicy);
            bool targetSharesOut = IsExternalSharingAllowed(targetPolicy);
            // Fails only when the source shares out and the target does not: source "allowed" with
            // target "notAllowed" gives true && !false, which is false and leads to a warning;
            // every other combination succeeds.
            result.Success = targetSharesOut || !sourceSharesOut;
            result.Status = result.Success ? TestStatus.Success : TestStatus.Warning;
            result.Message = result.Success
                ? string.Format(MigrationReadinessTests.SharingPolicy_Success, targetDomain)
                : string.Format(MigrationReadinessTests.SharingPolicy_MismatchSummary, 1, 1);
            if (!result.Success)
            {
                result.Warnings = MigrationReadinessWarning.DriveSharingDiffers;
            }

            return result;
        }

        /// <summary>
        /// Ignores case, so "ALLOWED" and "allowedwithwarning" both count as allowed; null or any
        /// other text returns false.
        /// </summary>
        private static bool IsExternalSharingAllowed(string policy)
        {
            return "allowed".Equals(policy, System.StringComparison.OrdinalIgnoreCase)
                || "allowedWithWarning".Equals(policy, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reports each caller-supplied export address that no configured ExportName produces once
        /// it is expanded to an address in ExportDomain. For example, if exportUsers is {a@x, b@x}
        /// and the configuration yields only A@x, one Blocking entry is raised for b@x and the
        /// message is formatted with 1 of 2.
        /// </summary>
        public BaseValidateResult CheckUserList(HashSet<string> exportUsers)
        {
            BaseValidateResult result = new BaseValidateResult();
            var issues = new List<ReadinessEntry>();

            // Addresses are compared ignoring case, and each missing address is yielded only once.
            foreach (var missingUser
                in exportUsers.Except(
                    _configuration.UserConfigurations
                        .Select(t => t.ExportName.ImportExportAsEmailAddress(_configuration.ExportDomain)),
                    System.StringComparer.OrdinalIgnoreCase))
            {
                issues.Add(new ReadinessEntry()
                {
                    Id = missingUser,
                    IssueType = ReadinessIssueType.ACL,
                    ItemType = ReadinessItemType.User,
                    Severity = ReadinessSeverity.Blocking,
                    Description = string.Format(MigrationReadinessTests.UserListCheck_Missing,
                        missingUser)
                });
            }

            // A single missing user is enough to fail the check; Status then becomes Warning and
            // the entries go to the MissingUserAccounts category.
            result.Success = issues.Count == 0;
            result.Message = result.Success
                ? MigrationReadinessTests.UserListCheck_Success
                : string.Format(MigrationReadinessTests.UserListCheck_Warning,
                    issues.Count, exportUsers.Count);
            result.Status = result.Success ? TestStatus.Success : TestStatus.Warning;
            if (!result.Success)
            {
                result.Warnings = MigrationReadinessWarning.MigrateMissingUsers;
                WriteResultsFile(ReadinessCategory.MissingUserAccounts, issues);
            }

            return result;
        }

        /// <summary>
        /// Looks only at configuration entries whose ExportObjectType is User and flags those whose
        /// export and import addresses are identical once each is expanded with its own domain.
        /// </summary>
        public BaseValidateResult CheckSameUserMigration()
        {
            BaseValidateResult result = new BaseValidateResult();
            var issues = new List<ReadinessEntry>();

            foreach (var userConfig
                in _configuration.UserConfigurations
                    .Where(t => t.ExportObjectType == UserType.User))
            {
                string export = userConfig.ExportName.ImportExportAsEmailAddress(_configuration.ExportDomain);
                string import = userConfig.ImportName.ImportExportAsEmailAddress(_configuration.ImportDomain);
                // Case is ignored, so "Bob" exported from example.com and "bob" imported to
                // example.com match and are flagged when ExportDomain and ImportDomain are the
                // same.
                if (export.Equals(import, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Id is the import address, and the description is formatted with the
                    // configuration entry itself rather than with either address.
                    issues.Add(new ReadinessEntry()
                    {
                        Id = import,
                        IssueType = ReadinessIssueType.SelfMigration,
                        ItemType = ReadinessItemType.User,
                        Severity = ReadinessSeverity.Warning,
                        Description = string.Format(
                            MigrationReadinessTests.UserCheckSameUser_Item,
                            userConfig)
                    });
                }
            }

            result.Success = issues.Count == 0;
            result.Message = result.Success
                ? MigrationReadinessTests.UserCheckSameUser_Success
                : MigrationReadinessTests.UserCheckSameUser_Failed;
            result.Status = result.Success
                ? TestStatus.Success
                : TestStatus.Warning;
            if (!result.Success)
            {
                result.Warnings = MigrationReadinessWarning.MigrateToSameAccount;
                WriteResultsFile(ReadinessCategory.SelfMigration, issues);
            }

            return result;
        }

        /// <summary>
        /// The reverse of CheckUserList: each configured ImportName, expanded with ImportDomain,
        /// that is not in importUsers becomes a Blocking ACLNotUsed entry under the InvalidSource
        /// category.
        /// </summary>
        public BaseValidateResult CheckExtraUserListEntries(HashSet<string> importUsers)
        {
            BaseValidateResult result = new BaseValidateResult();
            var issues = new List<ReadinessEntry>();
            foreach (var exceptionUser
                in _configuration.UserConfigurations
                    .Select(t =>
                    {
                        return t.ImportName.ImportExportAsEmailAddress(_configuration.ImportDomain);
                    })
                    .Except(importUsers, System.StringComparer.OrdinalIgnoreCase))
            {
                issues.Add(new ReadinessEntry()
                {
                    Id = exceptionUser,
                    IssueType = ReadinessIssueType.ACLNotUsed,
                    ItemType = ReadinessItemType.User,
                    Severity = ReadinessSeverity.Blocking,
                    Description = string.Format(
                        MigrationReadinessTests.UserListExtraCheck_Missing,
                        exceptionUser)
                });
            }

            result.Success = issues.Count == 0;
            result.Message = result.Success
                ? MigrationReadinessTests.UserListExtraCheck_Success
                : string.Format(MigrationReadinessTests.UserListExtraCheck_Warning,
                    issues.Count);
            result.Status = result.Success ? TestStatus.Success : TestStatus.Warning;
            if (!result.Success)
            {
                result.Warnings = MigrationReadinessWarning.ExtraAccountsToMigrate;
                WriteResultsFile(ReadinessCategory.InvalidSource, issues);
            }

            return result;
        }

        /// <summary>
        /// For every exported user, checks that the address DomainReplacer maps it to exists among
        /// importUsers; each miss is a Warning, not Blocking, and the message is formatted with the
        /// miss count and the size of exportUsers.
        /// </summary>
        public BaseValidateResult CheckUsers(
            HashSet<string> exportUsers, HashSet<string> importUsers)
        {
            BaseValidateResult result = new BaseValidateResult();
            var issues = new List<ReadinessEntry>();
            string entry;
            foreach (var user in exportUsers)
            {
                // entry is reset from user on every pass because ReplaceDomainAddreses rewrites it
                // in place; Id keeps the original address while the description shows both.
                entry = user;
                DomainReplacer.ReplaceDomainAddreses(ref entry,
                    DomainReplacementType.UserEmail, _configuration);
                // The lookup follows whatever comparer importUsers was built with, so whether case
                // matters depends on the caller.
                if (!importUsers.Contains(entry))
                {
                    issues.Add(new ReadinessEntry()
                    {
                        Id = user,
                        IssueType = ReadinessIssueType.ACLNotFound,
                        ItemType = ReadinessItemType.User,
                        Severity = ReadinessSeverity.Warning,
                        Description = string.Format(
                            MigrationReadinessTests.UserCheck_Missing,
                            user, entry)
                    });
                }
            }

            result.Success = issues.Count == 0;
            result.Message = result.Success
                ? MigrationReadinessTests.UserCheck_Success
                : string.Format(MigrationReadinessTests.UserCheck_Warning,
                    issues.Count, exportUsers.Count);
            result.Status = result.Success ? TestStatus.Success : TestStatus.Warning;
            if (!result.Success)
            {
                result.Warnings = MigrationReadinessWarning.MigratingToNewAccount;
                WriteResultsFile(ReadinessCategory.MigratingToNewAccount,
                    issues);
            }

            return result;
        }

        /// <summary>
        /// Applies the same mapping as CheckUsers to group keys: each export group whose mapped
        /// name is not a key of importGroups is reported as GroupNotFound, and member sets are
        /// ignored here.
        /// </summary>
        public BaseValidateResult CheckGroups(
            Dictionary<string, HashSet<string>> exportGroups,
            Dictionary<string, HashSet<string>> importGroups)
        {
            BaseValidateResult result = new BaseValidateResult();
            var issues = new List<ReadinessEntry>();

            string entry;
            foreach (var group in exportGroups.Keys)
            {
                entry = group;
                DomainReplacer.ReplaceDomainAddreses(ref entry,
                    DomainReplacementType.UserEmail, _configuration);
                // ContainsKey uses the comparer of the importGroups dictionary, which is chosen by
                // the caller.
                if (!importGroups.ContainsKey(entry))
                {
                    issues.Add(new ReadinessEntry()
                    {
                        Id = group,
                        IssueType = ReadinessIssueType.GroupNotFound,
                        ItemType = ReadinessItemType.Group,
                        Severity = ReadinessSeverity.Warning,
                        Description = string.Format(
                            MigrationReadinessTests.GroupCheck_Missing,
                            group, entry)
                    });
                }
            }

            result.Success = issues.Count == 0;
            result.Message = result.Success
                ? MigrationReadinessTests.GroupCheck_Success
                : string.Format(MigrationReadinessTests.GroupCheck_Warning, issues.Count, exportGroups.Count);
            result.Status = result.Success ? TestStatus.Success : TestStatus.Warning;
            if (!result.Success)
            {
                result.Warnings = MigrationReadinessWarning.MissingGroups;
                WriteResultsFile(ReadinessCategory.MissingGroups,
                    issues);
            }

            return result;
        }


        /// <summary>
        /// For each export group whose mapped name exists in importGroups, maps every member the
        /// same way and reports the members missing from the import group's set. Groups with no
        /// import match are skipped silently; CheckGroups reports those.
        /// </summary>
        public BaseValidateResult CheckGroupMembership(
            Dictionary<string, HashSet<string>> exportGroups,
            Dictionary<string, HashSet<string>> importGroups)
        {
            BaseValidateResult result = new BaseValidateResult();
            var issues = new List<ReadinessEntry>();
            long skipped = 0L;
            long hasIssues = 0L;

            foreach (var exportGroupKey in exportGroups.Keys)
            {
                // The mapped group name is kept apart from exportGroupKey, because the export
                // dictionary must still be indexed by the original key while the import side uses
                // the mapped one.
                string group = exportGroupKey;
                DomainReplacer.ReplaceDomainAddreses(ref group,
                    DomainReplacementType.UserEmail, _configuration);
                if (importGroups.ContainsKey(group))
                {
                    bool hasIssue = false;
                    foreach (var member in exportGroups[exportGroupKey])
                    {
                        string memberKey = member;
                        DomainReplacer.ReplaceDomainAddreses(ref memberKey,
                            DomainReplacementType.UserEmail, _configuration);
                        if (!importGroups[group].Contains(memberKey))
                        {
                            hasIssue = true;
                            issues.Add(new ReadinessEntry()
                            {
                                Id = member,
                                GroupId = exportGroupKey,
                                IssueType = ReadinessIssueType.GroupMemberNotFound,
                                ItemType = ReadinessItemType.GroupMember,
                                Severity = ReadinessSeverity.Warning,
                                Description = string.Format(
                                    MigrationReadinessTests.GroupMemberCheck_Missing,
                                    member, group, memberKey)
                            });
                        }
                    }

                    // skipped counts groups that were found on the import side and compared, not
                    // groups that were passed over. For example, with 3 export groups, 2 found and
                    // one of them missing 2 members, skipped=2, hasIssues=1 and issues.Count=2.
                    ++skipped;
                    if (hasIssue)
                    {
                        ++hasIssues;
                    }
                }
            }

            result.Success = issues.Count == 0;
            // The success message is formatted with the compared-group count and the total; the
            // warning message adds the number of groups with gaps and the number of missing
            // members.
            result.Message = result.Success
                ? string.Format(MigrationReadinessTests.GroupMemberCheck_Success,
                    skipped, exportGroups.Count)
                : string.Format(MigrationReadinessTests.GroupMemberCheck_Warning,
                skipped, exportGroups.Count, hasIssues, issues.Count);
            result.Status = result.Success ? TestStatus.Success : TestStatus.Warning;
            if (!result.Success)
            {
                result.Warnings = MigrationReadinessWarning.MissingGroupMembers;
                WriteResultsFile(ReadinessCategory.MissingGroupMembers, issues);
            }

            return result;
        }

        /// <summary>
        /// Fails when both GoogleMigrateItemsFromListedUsers and
        /// GoogleMigrateNonOwnedFolderContents are enabled; any other combination passes with an
        /// informational message.
        /// </summary>
        public BaseValidateResult CheckConflictedMigrationSettings()
        {
            BaseValidateResult result = new BaseValidateResult();
            if (_configuration.GoogleMigrateItemsFromListedUsers
            && _configuration.GoogleMigrateNonOwnedFolderContents)
            {
                // Unlike the other checks, this path gives Failed rather than Warning, and Success
                // is not assigned, so it stays at the value the new result starts with.
                result.Status = TestStatus.Failed;
                result.Message = MigrationReadinessTests.SettingConflictedItems_Error;
                result.Warnings = MigrationReadinessWarning.ConflictedMigrateItemSettings;
            }
            else
            {
                result.Success = true;
                result.Status = TestStatus.Success;
                result.Message = MigrationReadinessTests.SettingConflictedItems_Info;
            }

            return result;
        }
    }
}
