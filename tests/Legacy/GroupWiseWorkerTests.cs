using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using Newtonsoft.Json;

namespace Tests.Legacy
{
    /// <summary>
    /// Job W2, GroupWise (038): the worker migrates a mailbox of the GroupWise object API stand-in
    /// (an account file under STANDIN_DATA_FOLDER/GroupWise) into the S3 target of job W1.
    /// </summary>
    public class GroupWiseWorkerTests
    {
        internal static Configuration GroupWiseConfiguration(LegacyWorker worker)
        {
            var configuration = worker.NewConfiguration("legacy-gw", MigrationPlatformExport.GroupWise80);
            configuration.GroupWiseServerAddress = "127.0.0.1";
            configuration.GroupWiseServerPort = 1677;
            configuration.GroupWiseTrustedAppName = "legacy-test";
            configuration.GroupWiseTrustedAppKey = "legacy-test-key";
            configuration.ArchiveMigration = ArchiveMigration.Disabled; // the mailbox, not its archive
            return configuration;
        }

        private static object Mail(string subject, DateTime created) => new
        {
            ClassName = "GW.MESSAGE.MAIL",
            MessageID = Guid.NewGuid().ToString("N"),
            Subject = subject == null ? null : new { PlainText = subject },
            BodyText = new { PlainText = "Body of " + subject },
            Sender = new { DisplayName = "Sender", EmailAddress = "sender@source.test" },
            Recipients = new[] { new { DisplayName = "John Doe", EmailAddress = "jdoe@source.test", TargetType = "GWMAIL_TO" } },
            CreationDate = created,
            BoxType = "MAILBOX_OUT",
        };

        internal static void WriteAccount(string standIn, string userId, string[] subjects, string meeting)
        {
            var now = DateTime.UtcNow.Date.AddHours(9);
            var account = new
            {
                Name = userId,
                MailBox = new
                {
                    Name = "Mailbox",
                    ObjType = "MAILBOX_FOLDER",
                    Messages = subjects.Select((s, i) => Mail(s, now.AddDays(-i - 1))).ToArray(),
                    SubFolders = new object[]
                    {
                        new { Name = "Sent Items", ObjType = "MESSAGE_FOLDER", Messages = new object[0] },
                        new
                        {
                            Name = "Calendar",
                            ObjType = "CALENDAR_FOLDER",
                            Messages = new object[]
                            {
                                new
                                {
                                    ClassName = "GW.MESSAGE.APPOINTMENT",
                                    MessageID = Guid.NewGuid().ToString("N"),
                                    Subject = new { PlainText = meeting },
                                    BodyText = new { PlainText = "Agenda" },
                                    Sender = new { DisplayName = "John Doe", EmailAddress = "jdoe@source.test" },
                                    CreationDate = now.AddDays(-1),
                                    StartDate = now.AddDays(2),
                                    EndDate = now.AddDays(2).AddHours(1),
                                    Place = "Room 1",
                                },
                            },
                        },
                    },
                },
            };
            var folder = Path.Combine(standIn, "GroupWise");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, userId + ".json"), JsonConvert.SerializeObject(account));
        }

        [Fact]
        public void Worker_MigratesAGroupWiseMailboxIntoTheS3Target()
        {
            var worker = new LegacyWorker("gw");
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var subjects = new[] { "GW one " + tag, "GW two " + tag, "GW three " + tag };
            WriteAccount(worker.StandIn, "jdoe", subjects, "GW meeting " + tag);
            var configuration = GroupWiseConfiguration(worker);
            LegacyWorker.AddUser(configuration, "jdoe", "jdoe-gw@target.test");

            var (status, output) = worker.Run(configuration, "jdoe-gw@target.test");

            Assert.True(ResultStatus.Success == status, output);
            var stored = worker.TargetBucket();
            Assert.All(subjects, s => Assert.Contains(s, stored));
            Assert.Contains("GW meeting " + tag, stored);
        }

        [Fact]
        public void Worker_GroupWiseMailOlderThanTheEmailStartDate_IsNotMigrated()
        {
            var worker = new LegacyWorker("gw-dates");
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Created 1, 2 and 3 days ago; the start date lies between the second and the third.
            var subjects = new[] { "GW new " + tag, "GW recent " + tag, "GW old " + tag };
            WriteAccount(worker.StandIn, "jdoe", subjects, "GW meeting " + tag);
            var configuration = GroupWiseConfiguration(worker);
            configuration.EmailFromDate = DateTime.UtcNow.Date.AddDays(-2).AddHours(-12);
            LegacyWorker.AddUser(configuration, "jdoe", "jdoe-dates@target.test");

            var (status, output) = worker.Run(configuration, "jdoe-dates@target.test");

            Assert.True(ResultStatus.Success == status, output);
            var stored = worker.TargetBucket();
            Assert.Contains("GW new " + tag, stored);
            Assert.Contains("GW recent " + tag, stored);
            Assert.DoesNotContain("GW old " + tag, stored);
        }

        /// <summary>
        /// A mail without a subject (038 GroupWiseFolder.ProcessMessage) does not stop its folder:
        /// the older mails after it are still migrated.
        /// </summary>
        [Fact]
        public void Worker_GroupWiseMailWithoutSubject_TheRestOfItsFolderIsMigrated()
        {
            var worker = new LegacyWorker("gw-nosubject");
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            WriteAccount(worker.StandIn, "jdoe", new[] { null, "GW after " + tag, "GW last " + tag }, "GW meeting " + tag);
            var configuration = GroupWiseConfiguration(worker);
            LegacyWorker.AddUser(configuration, "jdoe", "jdoe-nosubject@target.test");

            var (_, output) = worker.Run(configuration, "jdoe-nosubject@target.test");

            var stored = worker.TargetBucket();
            Assert.True(stored.Contains("GW after " + tag) && stored.Contains("GW last " + tag), output);
        }

        /// <summary>A trashed mail without a subject (038 GroupWiseTrash.ProcessMessage) is migrated.</summary>
        [Fact]
        public void Worker_TrashedGroupWiseMailWithoutSubject_IsMigrated()
        {
            var worker = new LegacyWorker("gw-trash");
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            WriteAccount(worker.StandIn, "jdoe", new[] { "GW kept " + tag }, "GW meeting " + tag);
            var file = Path.Combine(worker.StandIn, "GroupWise", "jdoe.json");
            var account = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
            var trashed = Newtonsoft.Json.Linq.JObject.FromObject(Mail(null, DateTime.UtcNow.Date.AddHours(8)));
            trashed["BodyText"]["PlainText"] = "GW trashed " + tag;
            account["Trash"] = Newtonsoft.Json.Linq.JObject.FromObject(new { TrashEntries = new[] { new { Message = trashed } } });
            File.WriteAllText(file, account.ToString());
            var configuration = GroupWiseConfiguration(worker);
            LegacyWorker.AddUser(configuration, "jdoe", "jdoe-trash@target.test");

            var (_, output) = worker.Run(configuration, "jdoe-trash@target.test");

            Assert.True(worker.TargetBucket().Contains("GW trashed " + tag), output);
        }

        /// <summary>
        /// With a folder option other than All, a sent mail that the mailbox folder lists (038
        /// GroupwiseHelper.CanProcessMailMessage) is skipped there; the mailbox's other mail is migrated.
        /// </summary>
        [Fact]
        public void Worker_SentGroupWiseMailInTheMailbox_IsSkippedWhenNotAllFoldersAreMigrated()
        {
            var worker = new LegacyWorker("gw-sent");
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            WriteAccount(worker.StandIn, "jdoe", new[] { "GW received " + tag, "GW sent " + tag }, "GW meeting " + tag);
            var file = Path.Combine(worker.StandIn, "GroupWise", "jdoe.json");
            var account = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
            account["MailBox"]["Messages"][1]["BoxType"] = "GWBOX_SENT";
            File.WriteAllText(file, account.ToString());
            var configuration = GroupWiseConfiguration(worker);
            configuration.MigrationFolders = MigrationFolders.InboxAndSent;
            LegacyWorker.AddUser(configuration, "jdoe", "jdoe-sent@target.test");

            var (status, output) = worker.Run(configuration, "jdoe-sent@target.test");

            Assert.True(ResultStatus.Success == status, output);
            var stored = worker.TargetBucket();
            Assert.Contains("GW received " + tag, stored);
            Assert.DoesNotContain("GW sent " + tag, stored);
        }

        [Fact]
        public void Worker_UnknownGroupWiseUser_FailsAsTheExporterReportsIt()
        {
            var worker = new LegacyWorker("gw-unknown");
            Directory.CreateDirectory(Path.Combine(worker.StandIn, "GroupWise"));
            var configuration = GroupWiseConfiguration(worker);
            LegacyWorker.AddUser(configuration, "nobody", "nobody-gw@target.test");

            var (status, output) = worker.Run(configuration, "nobody-gw@target.test");

            // UserExporterBase turns the exporter's exception into UnknownException and logs it.
            Assert.True(ResultStatus.UnknownException == status, output);
            Assert.Contains("User migration has failed", output);
        }
    }
}
