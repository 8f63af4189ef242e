using Independentsoft.Exchange;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using Tests.Connectors;
using Tests.Core;
using Tests.Programs;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

namespace Tests.Exchange
{
    /// <summary>
    /// Job W2 for the Exchange / Office 365 source: the worker program (as tests/Core/WorkerTests.cs
    /// runs it) exports a user's mailbox through the EWS exporter (026 ExchangeWsUserExporter, direct
    /// EWS URL) from the EWS stand-in under STANDIN_DATA_FOLDER into the Amazon S3 target (s3rver).
    /// The two folders are top-level folders without a folder class, which the folder scan takes for
    /// mail folders (ExchangeFolderScanner.CacheFolder); every named folder class is a hidden string
    /// here. The target is the user's team documents (TeamDocument), which the licence rule does not
    /// count; the item classes and the mail storage are the settings the EWS exporter reads.
    /// </summary>
    public class ExchangeWorkerTests
    {
        private const string Ews = "https://ews.source.test/EWS/Exchange.asmx";
        private const string Mailbox = "anna@source.test";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ews-w2-" + Guid.NewGuid().ToString("N"));
        private readonly string _bucket = "ews-w2-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>Runs the action on the mailbox of the EWS stand-in under the given folder, through the EWS client.</summary>
        private static T InMailbox<T>(string standIn, Func<Independentsoft.Exchange.Service, T> action)
        {
            var previous = Environment.GetEnvironmentVariable("STANDIN_DATA_FOLDER");
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", standIn);
            try
            {
                return action(new Independentsoft.Exchange.Service(Ews, new System.Net.NetworkCredential("admin@source.test", "ews-secret"))
                {
                    ExchangeImpersonation = new Identity(Mailbox)
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", previous);
            }
        }

        /// <summary>Puts two messages into each of two new folders of the mailbox.</summary>
        private List<string> FillMailbox(string standIn)
        {
            return InMailbox(standIn, service =>
            {
                var subjects = new List<string>();
                foreach (var name in new[] { "Projects", "Travel" })
                {
                    var folderId = service.CreateFolder(new Folder(name), new StandardFolderId(StandardFolder.MailboxRoot));
                    for (var i = 0; i < 2; i++)
                    {
                        var message = new Message
                        {
                            Subject = $"W2 EWS {name} {Guid.NewGuid():N}",
                            Body = new Body("moved by the worker from " + name),
                            From = new Independentsoft.Exchange.Mailbox("sender@source.test"),
                            SentTime = DateTime.UtcNow.AddDays(-1),
                            InternetMessageId = $"<{Guid.NewGuid():N}@source.test>",
                        };
                        message.ToRecipients.Add(new Independentsoft.Exchange.Mailbox(Mailbox));
                        service.CreateItem(message, folderId);
                        subjects.Add(message.Subject);
                    }
                }

                return subjects;
            });
        }

        /// <summary>A W2 run from the mailbox of the EWS stand-in (direct EWS URL) into the S3 target.</summary>
        private Configuration MailboxConfiguration(string name, IntermediateMailStorage storage, params string[] itemTypes) => new Configuration
        {
            ConfigurationName = name,
            ApplicationName = _bucket,
            MigrationPlatform = MigrationPlatformExport.Exchange2016,
            MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
            ExchangeWsDirectEWSUrlExport = Ews,
            ExchangeWsCredentialMethodExport = ExchangeCredentialMethod.ImpersonateUsingAdministrativeUser,
            ExchangeWsAdminNameExport = "admin@source.test",
            ExchangeWsAdminPasswordExport = "ews-secret",
            ExchangeWsDomainNameExport = "source.test",
            ExchangeWsRetryCount = 1,
            ExchangeWsIncludedItemTypes = itemTypes.ToList(),
            MailStorage = storage,
            AmazonStorageAccessKeyImport = WorkerTests.S3Key,
            AmazonStorageSecretKeyImport = WorkerTests.S3Key,
            AmazonStorageBucketRegionImport = "eu-west-1",
            AmazonStorageBucketNameImport = _bucket,
            AmazonStorageDomainNameImport = "target.test",
            EmailFromDate = new DateTime(2000, 1, 1),
            EmailToDate = DateTime.UtcNow.AddDays(1),
        };

        [Fact]
        public void Worker_MigratesAnExchangeMailboxIntoTheS3Target()
        {
            var standIn = Path.Combine(_folder, "standin");
            var subjects = FillMailbox(standIn);

            var configuration = MailboxConfiguration("ews-w2", IntermediateMailStorage.SystemFile, "IPM.Note*");
            const string importName = "anna-w2@target.test";
            CloudSourcesTests.RunWorker(configuration, Mailbox, importName, _folder, "ews-w2.xml",
                new Dictionary<string, string> { ["STANDIN_DATA_FOLDER"] = standIn, ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url },
                user => { user.ObjectType = UserType.TeamDocument; user.ExportObjectType = UserType.User; });
            var target = WorkerTests.TargetBucket(_bucket);
            Assert.All(subjects, subject => Assert.Contains(subject, target));
        }

        /// <summary>
        /// With the default intermediate mail storage (026 ExchangeItemExporter.GetItemFile opens no buffer
        /// for it) the mailbox's messages are migrated too.
        /// </summary>
        [Fact]
        public void Worker_MigratesAnExchangeMailboxWithTheDefaultMailStorage()
        {
            var standIn = Path.Combine(_folder, "standin");
            var subjects = FillMailbox(standIn);

            CloudSourcesTests.RunWorker(MailboxConfiguration("ews-w2-default", new Configuration().MailStorage, "IPM.Note*"), Mailbox, "anna-w2d@target.test",
                _folder, "ews-w2-default.xml", new Dictionary<string, string> { ["STANDIN_DATA_FOLDER"] = standIn, ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url },
                user => { user.ObjectType = UserType.TeamDocument; user.ExportObjectType = UserType.User; });
            var target = WorkerTests.TargetBucket(_bucket);
            Assert.All(subjects, subject => Assert.Contains(subject, target));
        }

        /// <summary>
        /// An included item that is not a message (an appointment in a mail folder, for a target other than
        /// Office 365; 026 ExchangeItemExporter.ExportItem) does not stop the export: the mailbox's messages
        /// are still migrated.
        /// </summary>
        [Fact]
        public void Worker_AnIncludedAppointmentInAMailFolderDoesNotStopTheExport()
        {
            var standIn = Path.Combine(_folder, "standin");
            InMailbox(standIn, service => service.CreateItem(new Appointment("W2 EWS meeting") { SentTime = DateTime.UtcNow.AddDays(-1) },
                service.CreateFolder(new Folder("Meetings"), new StandardFolderId(StandardFolder.MailboxRoot))));
            var subjects = FillMailbox(standIn);

            // The appointment is recorded as a failed item, so the run ends with a warning.
            CloudSourcesTests.RunWorker(MailboxConfiguration("ews-w2-appointment", IntermediateMailStorage.SystemFile, "IPM.Note*", "IPM.Appointment"), Mailbox,
                "anna-w2a@target.test", _folder, "ews-w2-appointment.xml", new Dictionary<string, string> { ["STANDIN_DATA_FOLDER"] = standIn, ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url },
                user => { user.ObjectType = UserType.TeamDocument; user.ExportObjectType = UserType.User; }, ResultStatus.Warning);
            var target = WorkerTests.TargetBucket(_bucket);
            Assert.All(subjects, subject => Assert.Contains(subject, target));
        }

        /// <summary>
        /// W3, the Exchange/Office 365 target's calendar (026 ExchangeImportMonitor.ProcessCalendar ->
        /// ExchangeWSUserImporter.ImportCalendars): a worker run from a PST file with one appointment (the
        /// Independentsoft.Pst stand-in) into the mailbox of the EWS stand-in imports the calendar and then passes the
        /// clean-up of the rows stored for item attachments (CleanOldCalendarMigrationData: UserId and IsAttachment).
        /// </summary>
        [Fact]
        public void Worker_ImportsAPstCalendarIntoTheExchangeTargetAndCleansUp()
        {
            var standIn = Path.Combine(_folder, "standin");
            var meeting = "W3 EWS " + Guid.NewGuid().ToString("N");
            var calendar = new Independentsoft.Pst.Folder { Id = 11, DisplayName = "Calendar" };
            var start = DateTime.UtcNow.Date.AddDays(3).AddHours(9);
            calendar.Items.Add(new Independentsoft.Pst.Appointment { Id = 12, EntryId = Guid.NewGuid().ToByteArray(), Guid = Guid.NewGuid().ToByteArray(), MessageClass = "IPM.Appointment", Subject = meeting, StartTime = start, EndTime = start.AddHours(1), CreationTime = start.AddDays(-5), LastModificationTime = start.AddDays(-5) });
            var pst = new Independentsoft.Pst.PstFile();
            pst.MailboxRoot.Folders.Add(calendar);
            Directory.CreateDirectory(_folder);
            var pstPath = Path.Combine(_folder, "calendar.pst");
            pst.Save(pstPath);

            var configuration = new Configuration
            {
                ConfigurationName = "ews-w3",
                ApplicationName = _bucket,
                MigrationPlatform = MigrationPlatformExport.Pst,
                MigrationPlatformImport = MigrationPlatformImport.Exchange2016,
                PstEncoding = "utf-8",
                ExchangeWsDirectEWSUrl = Ews,
                ExchangeWsCredentialMethod = ExchangeCredentialMethod.ImpersonateUsingAdministrativeUser,
                ExchangeWsAdminName = "admin@source.test",
                ExchangeWsAdminPassword = "ews-secret",
                ExchangeWsDomainName = "source.test",
                ExchangeWsRetryCount = 1,
                AppointmentsToDate = DateTime.UtcNow.AddDays(30),
            };
            var user = new UserConfiguration(configuration)
            {
                ObjectType = UserType.Mailbox,
                ExportName = "pst-owner",
                ImportName = Mailbox,
                ProcessUser = true,
                ProcessContacts = false,
                ArchivePath = pstPath,
            };
            configuration.UserConfigurations.Add(user);
            var file = Path.Combine(_folder, "ews-w3.xml");
            configuration.Save(file);

            var run = ProgramProcess.Run(ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe"), $"\"/File:{file}\" \"/Name:{Mailbox}\"",
                new Dictionary<string, string> { ["STANDIN_DATA_FOLDER"] = standIn }, 600000);

            Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
            Assert.DoesNotContain("no such column", run.Output);
            Assert.DoesNotContain("Cleaning up the recorded calendar migration failed", run.Output);
            // The importer files the main calendar's appointments in a calendar folder below the mailbox's Calendar.
            var titles = InMailbox(standIn, service => service.FindFolder(new StandardFolderId(StandardFolder.Calendar), FolderQueryTraversal.Deep).Folders
                .SelectMany(folder => service.FindItem(folder.FolderId).Items).Select(item => item.Subject).ToList());
            Assert.Contains(meeting, titles);
        }

        /// <summary>
        /// The RRULE of an exported monthly appointment on the nth weekday, weekend day or day of the
        /// month (026 ExchangeICalHelper, as ExchangeAppointment writes it) keeps the position as
        /// BYSETPOS or BYMONTHDAY.
        /// </summary>
        [Theory]
        [InlineData(Independentsoft.Exchange.DayOfWeek.Weekday, DayOfWeekIndex.Second, ";INTERVAL=1;FREQ=MONTHLY;BYDAY=MO,TU,WE,TH,FR;BYSETPOS=2;")]
        [InlineData(Independentsoft.Exchange.DayOfWeek.WeekendDay, DayOfWeekIndex.Last, ";INTERVAL=1;FREQ=MONTHLY;BYDAY=SA,SU;BYSETPOS=-1;")]
        [InlineData(Independentsoft.Exchange.DayOfWeek.Day, DayOfWeekIndex.Third, ";INTERVAL=1;FREQ=MONTHLY;BYMONTHDAY=3;")]
        public void ICal_RelativeMonthlyRuleKeepsThePosition(Independentsoft.Exchange.DayOfWeek day, DayOfWeekIndex index, string expected)
        {
            Assert.Equal(expected, mireza.Migration.ExchangeWS.ExchangeICalHelper.BuildICalFromRecurrece(new RelativeMonthlyRecurrencePattern(1, day, index)));
        }

        /// <summary>
        /// The RRULE of an exported yearly appointment on the last weekday of March carries its
        /// frequency, as the absolute yearly rule does.
        /// </summary>
        [Fact]
        public void ICal_RelativeYearlyRuleIsYearly()
        {
            Assert.Equal(";FREQ=YEARLY;BYMONTH=3;BYDAY=MO,TU,WE,TH,FR;BYSETPOS=-1;", mireza.Migration.ExchangeWS.ExchangeICalHelper.BuildICalFromRecurrece(
                new RelativeYearlyRecurrencePattern(Independentsoft.Exchange.DayOfWeek.Weekday, DayOfWeekIndex.Last, Month.March)));
        }

        /// <summary>
        /// A rule ending on a date-only UNTIL, as all-day events write it, ends on that date.
        /// </summary>
        [Fact]
        public void ICal_DateOnlyUntilEndsTheRecurrence()
        {
            var recurrence = mireza.Migration.ExchangeWS.ExchangeICalHelper.BuildRecurranceFromICal(new DateTime(2024, 1, 1), "RRULE;FREQ=DAILY;UNTIL=20240131").Single();
            Assert.Equal(new DateTime(2024, 1, 31), ((EndDateRecurrenceRange)recurrence.Range).EndDate);
        }

        /// <summary>
        /// Attribute values (006 XmlParsing) are XML text: "1.5" reads as 1.5 on a machine whose culture
        /// writes decimals with a comma, and an "id:value" attribute reads into a nullable number.
        /// </summary>
        [Fact]
        public void XmlAttributes_ReadInvariantNumbersIntoPlainAndNullableTypes()
        {
            var previous = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var attributes = new[] { new System.Xml.Linq.XAttribute("size", "1.5"), new System.Xml.Linq.XAttribute("count", "x:42") };
                Assert.Equal(1.5m, mireza.Migration.ExchangeWS.XmlParsing.GetValue<decimal>(attributes, "size"));
                Assert.Equal(42, mireza.Migration.ExchangeWS.XmlParsing.GetValueWithId<int?>(attributes, "count", "x"));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
