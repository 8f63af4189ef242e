/*
 * Turns notification templates into ready-to-send EmailNotification objects for migration start,
 * summary, failure, per-item completion or failure, and scheduled project summaries. Each builder
 * splits the template's semicolon-separated address list and fills a dictionary keyed by
 * EmailNotificationParameterType names. It expands %%Name%% placeholders in the subject, then adds
 * any summary parameters and expands the body, so summary placeholders resolve only in the body.
 * Summaries come from the statistics repository, cached domain statistics and
 * BuildSummarizedErrors, and HTML reports come from the report manager. The scheduled summary
 * walks one project's running migrations through the slaves manager and collects text and reports
 * in a ReportBundle.
 */
using mireza.Common;
using mireza.Common.Mappers;
using mireza.Migration.Core;
using mireza.Migration.Core.TotalStats;
using mireza.Migration.MigrationProcess;
using mireza.Migration.Report;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Domain.Utils;
using PoweredBy.MasterService.Events;
using PoweredBy.MasterService.Report;
using PoweredBy.MasterService.Utils;

namespace PoweredBy.MasterService.EmailNotifications
{
    public partial class EmailBuilder : IEmailBuilder
    {
        #region Private Fields

        /// <summary>
        /// Source of the running migration ids that the scheduled summary walks.
        /// </summary>
        private readonly IOverallMigrationsState overallMigrationsState;

        /// <summary>
        /// Supplies per-user statistic entries for the per-item completed and failed emails.
        /// </summary>
        private readonly IStatisticMigrationRepository statisticMigrationRepository;

        /// <summary>
        /// Resolves a running migration id to its processing record, which carries the project,
        /// configuration and configuration name.
        /// </summary>
        private readonly IMigrationSlavesManager migrationSlavesManager;

        /// <summary>
        /// Produces the HTML report bytes attached to summary, per-item and scheduled emails.
        /// </summary>
        private readonly IReportManager reportManager;

        /// <summary>
        /// Handed to DomainStatisticsUtil when building the project totals block.
        /// </summary>
        private readonly ICacheProvider cacheProvider;

        private readonly IMappingService mapper;

        private readonly ITotalStatisticsFactory totalStatisticsFactory;

        private readonly IConnectionFactory connectionFactory;

        #endregion

        #region Logger

        private static readonly Logger logger = LogManager.GetLogger("email-builder");

        #endregion

        #region Public methods
        
        /// <summary>
        /// Throws ArgumentNullException for a null overall state, statistic repository, slaves
        /// manager, report manager, cache provider, statistics factory or connection factory, and
        /// stores the mapper as given.
        /// </summary>
        public EmailBuilder(IOverallMigrationsState overallMigrationsState, IStatisticMigrationRepository statisticMigrationRepository, IMigrationSlavesManager migrationSlavesManager, IReportManager reportManager, ICacheProvider cacheProvider, IMappingService mapper, ITotalStatisticsFactory totalStatisticsFactory, IConnectionFactory connectionFactory)
        {
            if (overallMigrationsState == null)
            {
                throw new ArgumentNullException(nameof(overallMigrationsState));
            }

            if (statisticMigrationRepository == null)
            {
                throw new ArgumentNullException(nameof(statisticMigrationRepository));
            }

            if (migrationSlavesManager == null)
            {
                throw new ArgumentNullException(nameof(migrationSlavesManager));
            }

            if (reportManager == null)
            {
                throw new ArgumentNullException(nameof(reportManager));
            }

            if (cacheProvider == null)
            {
                throw new ArgumentNullException(nameof(cacheProvider));
            }

            this.overallMigrationsState = overallMigrationsState;
            this.statisticMigrationRepository = statisticMigrationRepository;
            this.migrationSlavesManager = migrationSlavesManager;
            this.statisticMigrationRepository = statisticMigrationRepository;
            this.reportManager = reportManager;
            this.cacheProvider = cacheProvider;
            this.mapper = mapper;
            this.totalStatisticsFactory = totalStatisticsFactory ?? throw new ArgumentNullException(nameof(totalStatisticsFactory));
            this.connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));

        }

        /// <summary>
        /// All of the building runs on the caller's thread before the task exists, so an exception
        /// raised while building is thrown directly from this call rather than being stored in the
        /// returned task.
        /// </summary>
        public System.Threading.Tasks.Task<EmailNotification> BuildMigrationStartEmailAsync(EmailNotificationModel emailNotificationModel, BaseMigrationDataEventArgs migrationData)
        {
            return System.Threading.Tasks.Task.FromResult(this.BuildMigrationStartEmail(emailNotificationModel, migrationData));
        }

        /// <summary>
        /// The start email carries only the common parameters: there is no summary and no report,
        /// and BatchName and ConfigurationName both receive the configuration name.
        /// </summary>
        private EmailNotification BuildMigrationStartEmail(EmailNotificationModel model, BaseMigrationDataEventArgs migrationData)
        {
            var notification = new EmailNotification
            {
                To = this.ParseAddresses(model.Address)
            };

            // A dictionary initializer throws on a repeated key, so each parameter type can appear
            // only once. The later Add of a summary key relies on that key not being present yet.
            var parameters = new Dictionary<string, string>
            {
                { GetParameterName(EmailNotificationParameterType.CurrentDateTime), this.GetLocalTime(model.LocalTimeZone) },
                { GetParameterName(EmailNotificationParameterType.MachineName), GetServerName() },
                { GetParameterName(EmailNotificationParameterType.ProjectName), migrationData.DomainName },
                { GetParameterName(EmailNotificationParameterType.BatchName), migrationData.ConfigurationName },
                { GetParameterName(EmailNotificationParameterType.ConfigurationName), migrationData.ConfigurationName },
            };

            // The subject is expanded from the common parameters only; it is filled before any
            // summary text is added.
            notification.Subject = this.ReplaceParameters(model.Subject, parameters);
            notification.Body = this.ReplaceParameters(model.Body, parameters);

            return notification;
        }

        public System.Threading.Tasks.Task<EmailNotification> BuildMigrationSummaryEmailAsync(MigrationSummaryEmailNotificationModel emailNotificationModel, MigrationProgressChangedEventArgs migrationData)
        {
            return System.Threading.Tasks.Task.FromResult(this.BuildMigrationSummaryEmail(emailNotificationModel, migrationData));
        }

        /// <summary>
        /// Builds the end-of-run summary: the common parameters, a MigrationSummary block for the
        /// body, and, if the template asks for it, an HTML report whose kind depends on progress.
        /// </summary>
        private EmailNotification BuildMigrationSummaryEmail(MigrationSummaryEmailNotificationModel model, MigrationProgressChangedEventArgs migrationData)
        {
            var notification = new EmailNotification
            {
                To = this.ParseAddresses(model.Address),
            };

            var parameters = new Dictionary<string, string>
            {
                { GetParameterName(EmailNotificationParameterType.CurrentDateTime), this.GetLocalTime(model.LocalTimeZone) },
                { GetParameterName(EmailNotificationParameterType.MachineName), GetServerName() },
                { GetParameterName(EmailNotificationParameterType.ProjectName), migrationData.DomainName },
                { GetParameterName(EmailNotificationParameterType.BatchName),  migrationData.ConfigurationName},
                { GetParameterName(EmailNotificationParameterType.ConfigurationName), migrationData.ConfigurationName },
            };

            notification.Subject = this.ReplaceParameters(model.Subject, parameters);
            // Added after the subject is built, so a %%MigrationSummary%% placeholder in the
            // subject stays literal and the long summary text reaches only the body.
            parameters.Add(GetParameterName(EmailNotificationParameterType.MigrationSummary), BuildSummarizedErrors(migrationData.Configuration, migrationData.MigrationId, migrationData.ConfigurationName));

            notification.Body = this.ReplaceParameters(model.Body, parameters);

            // A run below 100 percent gets the general report for all items. For example, 73
            // percent calls GenerateReport(id, null), which selects ReportType.Full. At 100
            // percent or more, the completed-migration report is built from the configuration and
            // the elapsed time.
            if (model.Data.GenerateMigrationReport)
            {
                byte[] report;
                if (migrationData.CompletedProgressInPercent < 100)
                {
                    // Guid.Parse throws FormatException when MigrationId is not in a GUID format,
                    // and that exception ends the whole build.
                    report = this.GenerateReport(Guid.Parse(migrationData.MigrationId), null);
                }
                else
                {
                    report = this.GenerateReport(Guid.Parse(migrationData.MigrationId), migrationData.Configuration, migrationData.ElapsedTime);
                }

                // A null array and a zero-length array both count as failure; in either case
                // Attachments stays null and only a warning is logged.
                if (report != null && report.Length != 0)
                {
                    notification.Attachments = new Dictionary<string, byte[]>
                    {
                        { $"{migrationData.ConfigurationName} detailed report.html", report }
                    };
                }
                else
                {
                    logger.Warn("Failed to generate report for migration {0}", migrationData.MigrationId);
                }
            }

            return notification;
        }

        /// <summary>
        /// Splits on every semicolon and keeps empty pieces. For example, "a@x;b@x;" gives ["a@x",
        /// "b@x", ""]. A null address string throws NullReferenceException.
        /// </summary>
        private List<string> ParseAddresses(string addresses)
        {
            return Enumerable.ToList(addresses.Split(';'));
        }

        public System.Threading.Tasks.Task<EmailNotification> BuildMigrationFailedEmailAsync(EmailNotificationModel emailNotificationModel, BaseMigrationDataEventArgs migrationData, string errorMessage)
        {
            return System.Threading.Tasks.Task.FromResult(this.BuildMigrationFailedEmail(emailNotificationModel, migrationData, errorMessage));
        }
        /// <summary>
        /// Same flow as the summary email, plus a FailureReason parameter taken from errorMessage.
        /// It never attaches a report.
        /// </summary>
        private EmailNotification BuildMigrationFailedEmail(EmailNotificationModel model, BaseMigrationDataEventArgs migrationData, string errorMessage)
        {
            var notification = new EmailNotification
            {
                To = this.ParseAddresses(model.Address),
            };

            var parameters = new Dictionary<string, string>
            {
                { GetParameterName(EmailNotificationParameterType.CurrentDateTime), this.GetLocalTime(model.LocalTimeZone) },
                { GetParameterName(EmailNotificationParameterType.MachineName), GetServerName() },
                { GetParameterName(EmailNotificationParameterType.ProjectName), migrationData.DomainName },
                { GetParameterName(EmailNotificationParameterType.FailureReason), errorMessage },
                { GetParameterName(EmailNotificationParameterType.BatchName),  migrationData.ConfigurationName},
                { GetParameterName(EmailNotificationParameterType.ConfigurationName), migrationData.ConfigurationName },
            };

            notification.Subject = this.ReplaceParameters(model.Subject, parameters);
            parameters.Add(GetParameterName(EmailNotificationParameterType.MigrationSummary), BuildSummarizedErrors(migrationData.Configuration, migrationData.MigrationId, migrationData.ConfigurationName));

            notification.Body = this.ReplaceParameters(model.Body, parameters);

            return notification;
        }

        public System.Threading.Tasks.Task<EmailNotification> BuildMigrationItemsCompletedEmailAsync(EmailNotificationModel emailNotificationModel, BaseMigrationDataEventArgs migrationData, List<string> items)
        {
            return System.Threading.Tasks.Task.FromResult(this.BuildMigrationItemsCompletedEmail(emailNotificationModel, migrationData, items));
        }

        /// <summary>
        /// UsersSummary lists one formatted block per statistic entry that the repository returns
        /// for the given item ids in this migration.
        /// </summary>
        private EmailNotification BuildMigrationItemsCompletedEmail(EmailNotificationModel model, BaseMigrationDataEventArgs migrationData, List<string> items)
        {
            var notification = new EmailNotification
            {
                To = this.ParseAddresses(model.Address)
            };

            var parameters = new Dictionary<string, string>
            {
                { GetParameterName(EmailNotificationParameterType.CurrentDateTime), this.GetLocalTime(model.LocalTimeZone) },
                { GetParameterName(EmailNotificationParameterType.MachineName), GetServerName() },
                { GetParameterName(EmailNotificationParameterType.ProjectName), migrationData.DomainName },
                { GetParameterName(EmailNotificationParameterType.BatchName),  migrationData.ConfigurationName},
                { GetParameterName(EmailNotificationParameterType.ConfigurationName), migrationData.ConfigurationName },
            };

            notification.Subject = this.ReplaceParameters(model.Subject, parameters);
            parameters.Add(GetParameterName(EmailNotificationParameterType.UsersSummary), (this.BuildMigrationStatistics(migrationData.MigrationId, items)));

            notification.Body = this.ReplaceParameters(model.Body, parameters);

            // Only the MigrationItemCompletedEmailNotificationModel subtype can request a report.
            // Passing the item list makes GenerateReport choose ReportType.MultiIndividual, so the
            // report covers just those items.
            if (model is MigrationItemCompletedEmailNotificationModel migrationItemCompletedEmailNotificationModel && migrationItemCompletedEmailNotificationModel.Data.GenerateMigrationReport)
            {
                var report = this.GenerateReport(Guid.Parse(migrationData.MigrationId), items);
                // Here only a null result counts as failure; a zero-length array would still be
                // attached.
                if (report != null)
                {
                    notification.Attachments = new Dictionary<string, byte[]>
                    {
                        { $"{migrationData.ConfigurationName} detailed report.html", report }
                    };
                }
                else
                {
                    logger.Warn("Failed to generate report for migration {0} and the following items ids: {1}", migrationData.MigrationId, string.Join(",", items));
                }
            }

            return notification;
        }

        public System.Threading.Tasks.Task<EmailNotification> BuildMigrationItemsFailedEmailAsync(EmailNotificationModel emailNotificationModel, BaseMigrationDataEventArgs migrationData, List<string> items)
        {
            return System.Threading.Tasks.Task.FromResult(this.BuildMigrationItemsFailedEmail(emailNotificationModel, migrationData, items));
        }

        /// <summary>
        /// Mirrors the completed-items email, but fills FailedUsersSummary and checks
        /// MigrationItemFailedNotificationModel for the report flag.
        /// </summary>
        private EmailNotification BuildMigrationItemsFailedEmail(EmailNotificationModel model, BaseMigrationDataEventArgs migrationData, List<string> items)
        {
            var notification = new EmailNotification
            {
                To = this.ParseAddresses(model.Address)
            };

            var parameters = new Dictionary<string, string>
            {
                { GetParameterName(EmailNotificationParameterType.CurrentDateTime), this.GetLocalTime(model.LocalTimeZone) },
                { GetParameterName(EmailNotificationParameterType.MachineName), GetServerName() },
                { GetParameterName(EmailNotificationParameterType.ProjectName), migrationData.DomainName },
                { GetParameterName(EmailNotificationParameterType.BatchName),  migrationData.ConfigurationName},
                { GetParameterName(EmailNotificationParameterType.ConfigurationName), migrationData.ConfigurationName },
            };

            notification.Subject = this.ReplaceParameters(model.Subject, parameters);
            parameters.Add(GetParameterName(EmailNotificationParameterType.FailedUsersSummary), (this.BuildMigrationStatistics(migrationData.MigrationId, items)));

            notification.Body = this.ReplaceParameters(model.Body, parameters);

            if (model is MigrationItemFailedNotificationModel migrationItemFailedNotificationModel && migrationItemFailedNotificationModel.Data.GenerateMigrationReport)
            {
                var report = this.GenerateReport(Guid.Parse(migrationData.MigrationId), items);
                if (report != null)
                {
                    notification.Attachments = new Dictionary<string, byte[]>
                    {
                        { $"{migrationData.ConfigurationName} detailed report.html", report }
                    };
                }
                else
                {
                    logger.Warn("Failed to generate report for migration {0} and the following items ids: {1}", migrationData.MigrationId, string.Join(",", items));
                }
            }

            return notification;
        }


        public System.Threading.Tasks.Task<EmailNotification> BuildScheduledSummaryEmailAsync(ScheduledEmailNotificationModel emailNotificationModel, Guid projectId, string domainName, string licenceKey)
        {
            return System.Threading.Tasks.Task.FromResult(this.BuildScheduledSummaryEmail(emailNotificationModel, projectId, domainName, licenceKey));
        }

        /// <summary>
        /// Project-level digest without migration-specific parameters. ProjectName comes from
        /// domainName, and the body gets the running-migration text and the domain totals.
        /// </summary>
        private EmailNotification BuildScheduledSummaryEmail(ScheduledEmailNotificationModel model, Guid projectId, string domainName, string licenceKey)
        {
            var notification = new EmailNotification
            {
                To = this.ParseAddresses(model.Address)
            };

            var parameters = new Dictionary<string, string>
            {
                { GetParameterName(EmailNotificationParameterType.CurrentDateTime), this.GetLocalTime(model.LocalTimeZone) },
                { GetParameterName(EmailNotificationParameterType.MachineName), GetServerName() },
                { GetParameterName(EmailNotificationParameterType.ProjectName), domainName },
            };

            notification.Subject = this.ReplaceParameters(model.Subject, parameters);

            // The bundle is built before the body because it supplies both the
            // InProgressMigrationSummary text and the attachments.
            var bundle = this.BuildRunningMigrationsReport(projectId, model.Data.GenerateMigrationReport);

            parameters.Add(GetParameterName(EmailNotificationParameterType.InProgressMigrationSummary), bundle.GetText());
            parameters.Add(GetParameterName(EmailNotificationParameterType.ProjectSummary), (this.BuildDomainStatistics(domainName, licenceKey)));

            notification.Body = this.ReplaceParameters(model.Body, parameters);
            // Attachments is null when report generation is off or no running migration belongs to
            // the project. It is an empty dictionary when migrations matched but every report
            // failed.
            notification.Attachments = bundle.GetAttachments();

            return notification;
        }

        /// <summary>
        /// Holds the target buffer for List.ForEach through a method group. output must be assigned
        /// before AppendStatisticEntry runs, as BuildMigrationStatistics does right after
        /// construction.
        /// </summary>
        private sealed class UserStatisticsWriter
        {
            public StringBuilder output;
            public UserStatisticsWriter()
            {
            }

            internal void AppendStatisticEntry(UserStatisticEntry entry)
            {
                output.AppendLine(EmailBuilder.FormatUserStatisticEntry(entry));
            }
        }

        /// <summary>
        /// Collects summarized text and optional reports for the running migrations that belong to
        /// projectId.
        /// </summary>
        private EmailBuilder.ReportBundle BuildRunningMigrationsReport(Guid projectId, bool generateReports)
        {
            var bundle = new EmailBuilder.ReportBundle();
            var runningMigrations = this.overallMigrationsState.GetRunningMigrations();
            var sb = new StringBuilder();

            foreach (var migrationInfo in runningMigrations)
            {
                // Ids without a processing record, or whose record belongs to another project, add
                // nothing to the text or the attachments.
                var processingMigration = this.migrationSlavesManager.GetProcessingMigrationById(migrationInfo.Key);
                if (processingMigration is not null && processingMigration.ProjectId == projectId)
                {
                    sb.AppendLine(BuildSummarizedErrors(processingMigration.Configuration, migrationInfo.Key, processingMigration.ConfigurationName));

                    if (generateReports)
                    {
                        // The dictionary is created on the first matching migration only, which
                        // keeps attachments null when nothing matched.
                        if (bundle.GetAttachments() is null)
                        {
                            bundle.SetAttachments(new Dictionary<string, byte[]>());
                        }

                        var fileName = string.Format("{0} detailed report.html", processingMigration.ConfigurationName);
                        var report = this.GenerateReport(Guid.Parse(migrationInfo.Key), null);
                        if (report != null)
                        {
                            // The key is the configuration name, so two running migrations with
                            // the same configuration name leave only the later report.
                            bundle.GetAttachments()[fileName] = report;
                        } else {
                            logger.Warn("Failed to generate report for migration {0}", migrationInfo.Key);
                        }
                    }
                }
            }

            // An empty builder means no matching migration produced text, so the body gets a fixed
            // explanatory line instead of an empty block.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                sb.AppendLine("There are no running migrations in this project.");
            }

            bundle.SetText(sb.ToString());

            return bundle;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each key K replaces every "%%K%%" with an ordinal, case-sensitive match. For example,
        /// "Run %%ProjectName%% on %%MachineName%%" with ProjectName=Sales and MachineName=HOST1
        /// becomes "Run Sales on HOST1". Placeholders with no matching key stay as written.
        /// </summary>
        private string ReplaceParameters(string text, Dictionary<string, string> parameters)
        {
            foreach (var parameter in parameters)
            {
                text = text.Replace("%%" + parameter.Key + "%%", parameter.Value);
            }

            return text;
        }

        /// <summary>
        /// The offset is in minutes with the sign inverted: a value of -120 gives UtcNow plus 120
        /// minutes, and 60 gives UtcNow minus one hour. Null means UTC.
        /// </summary>
        private string GetLocalTime(int? localTimeZone)
        {
            return DateTime.UtcNow.AddMinutes((localTimeZone.HasValue ? localTimeZone.Value : 0) * -1).ToString("yyyy-MM-dd HH:mm:ss");
        }

        private string GetServerName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Returns the project totals block, or an empty string when no statistics model is
        /// available. Any exception is logged and replaced by a single error line so the email is
        /// still sent.
        /// </summary>
        private string BuildDomainStatistics(string domainName, string licenceKey)
        {
            var sb = new StringBuilder();
            try
            {
                // Reads the statistics under the fixed "master" name for the licence key through
                // the cache provider.
                var statistics = DomainStatisticsUtil.GetStatisticsModel("master", licenceKey, this.cacheProvider);
                if (statistics is not null)
                {
                    sb.AppendLine("Totals");
                    sb.AppendFormat("Domain: {0} {1}", domainName, Environment.NewLine);
                    sb.AppendFormat("{0} {1}", statistics.SummaryInfo, Environment.NewLine);
                    sb.AppendFormat("{0} {1}", statistics.LicenseSummary, Environment.NewLine);

                    sb.AppendFormat("Migrated Kb/S: {0} - Migrated Items/s: {1} {2}", statistics.AverageKbSec, statistics.AverageItemsSec, Environment.NewLine);
                    sb.AppendFormat("{0} {1}", statistics.PerformanceSummary, Environment.NewLine);
                    sb.AppendLine("--------------------------");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to build domain statistic");
                sb.AppendFormat("** ERROR WHILE QUERYING DOMAIN STATISTICS **{0}", Environment.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one formatted block per returned entry. If the query or the formatting throws,
        /// the blocks already written are kept and an error line is appended after them.
        /// </summary>
        private string BuildMigrationStatistics(string migrationId, List<string> items)
        {
            var writer = new UserStatisticsWriter();
            writer.output = new StringBuilder();

            try
            {
                this.statisticMigrationRepository.GetUserStatisticEntries(migrationId, items).ForEach(writer.AppendStatisticEntry);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to build migration statistic for migration {0}");
                writer.output.AppendFormat("** ERROR WHILE QUERYING MIGRATION STATISTICS **{0}", Environment.NewLine);
            }

            return writer.output.ToString();
        }

        /// <summary>
        /// Produces a block that opens with the line "Totals", lists the per-user counters one per
        /// line, and ends with a dashed separator line.
        /// </summary>
        private static string FormatUserStatisticEntry(UserStatisticEntry entry)
        {
            var sb = new StringBuilder("Totals");
            sb.AppendLine();
            sb.AppendFormat("User Id: {0} {1}", entry.UserId, Environment.NewLine);
            sb.AppendFormat("Migration Status: {0} {1}", entry.Status, Environment.NewLine);
            sb.AppendFormat("Slave: {0} {1}", entry.SlaveId, Environment.NewLine);
            sb.AppendFormat("Total Export Failures: {0} {1}", entry.TotalExportFailure, Environment.NewLine);
            sb.AppendFormat("Total Import Failures: {0} {1}", entry.TotalImportFailure, Environment.NewLine);
            sb.AppendFormat("Total Export Success: {0} {1}", entry.TotalExportSuccess, Environment.NewLine);
            sb.AppendFormat("Total Import Success: {0} {1}", entry.TotalImportSuccess, Environment.NewLine);
            // A missing SizeImported is passed on as null instead of zero, so
            // StrFormatByteSizeCustom decides how an unknown size is shown.
            sb.AppendFormat("Total Size Imported: {0} {1}", StringUtil.StrFormatByteSizeCustom(entry.SizeImported.HasValue ? (double?)entry.SizeImported.Value : null, 2), Environment.NewLine);
            sb.AppendLine("--------------------------");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the enum member name, for example ProjectName for
        /// EmailNotificationParameterType.ProjectName. That name is the text ReplaceParameters
        /// looks for between the %% markers.
        /// </summary>
        private static string GetParameterName(EmailNotificationParameterType parameterType)
        {
            return Enum.GetName(typeof(EmailNotificationParameterType), parameterType);
        }

        /// <summary>
        /// A null item list selects the full report and a non-null list selects the report for
        /// those items only. The result is the report bytes on Success and null for any other state
        /// or a null result.
        /// </summary>
        private byte[] GenerateReport(Guid migrationId, List<string> items)
        {
            byte[] report = null;

            var reportType = items is null ? ReportType.Full : ReportType.MultiIndividual;
            // .Result blocks the calling thread until the report task finishes, and a failure
            // inside that task is rethrown here as an AggregateException.
            var result = this.reportManager.GenerateReportAsync(migrationId, items, reportType).Result;
            if (result != null && result.State == GenerateReportState.Success)
            {
                try
                {
                    report = result.Report;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed generating report.");
                }
            }

            return report;
        }

        /// <summary>
        /// Builds the report for a finished migration from its configuration and elapsed time. A
        /// non-Success state gives null, just as in the item-list overload.
        /// </summary>
        private byte[] GenerateReport(Guid migrationId, Configuration configuration, System.TimeSpan elapsedTime)
        {
            byte[] report = null;
            var result = this.reportManager.GenerateCompletedMigrationReport(migrationId, configuration, elapsedTime);
            if (result != null && result.State == GenerateReportState.Success)
            {
                try
                {
                    report = result.Report;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed generating report.");
                }
            }

            return report;
        }

        #endregion

        /// <summary>
        /// Carries the running-migration text and the optional attachment map from
        /// BuildRunningMigrationsReport back to the scheduled summary. The map stays null until the
        /// first report is requested.
        /// </summary>
        private sealed class ReportBundle
        {
            private string text;
            private Dictionary<string, byte[]> attachments;
            public ReportBundle()
            {
            }

            public string GetText()
            {
                return text;
            }
            public void SetText(string value)
            {
                text = value;
            }

            public Dictionary<string, byte[]> GetAttachments()
            {
                return attachments;
            }
            public void SetAttachments(Dictionary<string, byte[]> value)
            {
                attachments = value;
            }
        }
    }
}
