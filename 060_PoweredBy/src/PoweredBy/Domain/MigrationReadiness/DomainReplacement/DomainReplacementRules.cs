/*
 * Runs the migration-readiness check that every exported user, every exported group and the export
 * domain have an entry in the configured domain replacements table. CheckDomainReplacements clears
 * DomainReplacer's cache and returns early in two cases: success when no file is configured,
 * failure when the configured file is missing. Otherwise it collects one blocking ReadinessEntry
 * for each name missing from the table's keys. An empty list means success; otherwise
 * SetupFailureResult picks Failed, Warning or the default status from the configuration, and the
 * entries are written to a results file through the base class.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using PoweredBy.Localization;

namespace PoweredBy.Domain.MigrationReadiness.DomainReplacement;

public class DomainReplacementRules : BaseReadinessRules
{
    public DomainReplacementRules(Configuration configuration, string resultsPath) : base(configuration, resultsPath)
    {
    }

    /// <summary>
    /// Only the keys of exportGroups are checked; the member sets they map to are ignored.
    /// </summary>
    public BaseValidateResult CheckDomainReplacements(HashSet<string> exportUsers, Dictionary<string, HashSet<string>> exportGroups)
    {
        // Clears the cache before GetDomainReplacementsTable is called below, so that call is not
        // served from a table cached by an earlier check.
        DomainReplacer.ClearCache();

        BaseValidateResult result = new BaseValidateResult();

        if (!string.IsNullOrEmpty(_configuration.DomainReplacementsFile))
        {
            if (!File.Exists(_configuration.DomainReplacementsFile))
            {
                result.Message = string.Format(
                    MigrationReadinessTests.AddressReplacementsCheck_FailedFile,
                    _configuration.DomainReplacementsFile
                );
                result.Status = TestStatus.Failed;
                result.Warnings = MigrationReadinessWarning.DomainReplacements;
                return result;
            }
        }
        else
        {
            // No configured file means the check passes without looking at any user or group.
            // SetupSuccessResult sets only Status and Message.
            SetupSuccessResult(result);
            return result;
        }
        
        List<ReadinessEntry> failedUsers = [];

        Dictionary<string, string> replacements = DomainReplacer.GetDomainReplacementsTable(_configuration);
        // A null table skips every lookup and leaves the list empty, so the check then reports
        // success.
        if (replacements != null)
        {
            foreach (string user in exportUsers.Except(replacements.Keys))
            {
                ReadinessEntry entry = new ReadinessEntry()
                {
                    Id = user,
                    IssueType =  ReadinessIssueType.DomainReplacements,
                    ItemType = ReadinessItemType.User,
                    Severity =  ReadinessSeverity.Blocking,
                    Description = $"User '{user}' not defined in domain replacements file!"
                };
                failedUsers.Add(entry);
            }
            
            // Group entries go into the same list as users, so the count passed on covers both.
            foreach (string group in exportGroups.Keys.Except(replacements.Keys))
            {
                ReadinessEntry entry = new ReadinessEntry()
                {
                    Id = group,
                    IssueType =  ReadinessIssueType.DomainReplacements,
                    ItemType = ReadinessItemType.Group,
                    Severity =  ReadinessSeverity.Blocking,
                    Description = $"Group '{group}' not defined in domain replacements file!"
                };
                failedUsers.Add(entry);
            }
            
            // The export domain is checked even when every user and group matched, and it adds at
            // most one entry.
            if (!replacements.Keys.Contains(_configuration.ExportDomain))
            {
                ReadinessEntry entry = new ReadinessEntry()
                {
                    Id = _configuration.ExportDomain,
                    IssueType =  ReadinessIssueType.DomainReplacements,
                    ItemType = ReadinessItemType.Domain,
                    Severity =  ReadinessSeverity.Blocking,
                    Description = $"Domain '{_configuration.ExportDomain}' not defined in domain replacements file!"
                };
                failedUsers.Add(entry);
            }
        }
        
        // failedUsers also holds group and domain entries, and its count is what
        // SetupFailureResult reports.
        result.Success = failedUsers.Count == 0;
        if (result.Success)
        {
            SetupSuccessResult(result);
        }
        else
        {
            SetupFailureResult(failedUsers.Count, result);
            
            // The results file is written only on failure; success leaves any earlier file
            // untouched by this method.
            WriteResultsFile($"domain-replacements", failedUsers);
        }
        
        return result;
    }

    private static void SetupSuccessResult(BaseValidateResult result)
    {
        result.Status = TestStatus.Success;
        result.Message = MigrationReadinessTests.AddressReplacementsCheck_Success;
    }

    private void SetupFailureResult(long nonMatchingObjects, BaseValidateResult result)
    {
        // CsvOnly takes precedence: with it set, any unmatched object fails the check whatever
        // NonMatchedAddressReplacementBehaviour says.
        if (_configuration.DomainReplacementsFromCsvOnly)
        {
            result.Status = TestStatus.Failed;
            result.Warnings = MigrationReadinessWarning.DomainReplacements;
            result.Message = string.Format(
                MigrationReadinessTests.AddressReplacementsCsvOnly_Failed,
                nonMatchingObjects
            );
            return;
        }
            
        // LeaveOriginal only downgrades the outcome to Warning; the count still appears in the
        // message.
        if (_configuration.NonMatchedAddressReplacementBehaviour ==
            NonMatchedAddressReplacementBehaviour.LeaveOriginal)
        {
            result.Status = TestStatus.Warning;
            result.Warnings = MigrationReadinessWarning.DomainReplacements;
            result.Message = string.Format(
                MigrationReadinessTests.AddressReplacementsLeaveOriginal_Warning,
                nonMatchingObjects
            );
        }
        else
        {
            // info, discard email addresses that has no match in domain table
            result.Status = default;
            
            // Status is the enum's default value, and Warnings is not set in this branch, unlike
            // the other two.
            result.Message = string.Format(
                MigrationReadinessTests.AddressReplacementsCheck_Info,
                nonMatchingObjects
            );
        }
    }

}
