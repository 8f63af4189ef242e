using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using Newtonsoft.Json;

namespace Tests.Legacy
{
    /// <summary>
    /// Job W2, Lotus Notes (061 with 013): the worker migrates a mail database of the Domino
    /// stand-in (a folder under STANDIN_DATA_FOLDER/Domino holding database.json and its documents)
    /// into the Exchange target stand-in.
    /// </summary>
    public class NotesWorkerTests
    {
        private const string Server = "Mail01/Acme";
        private const string DatabasePath = "mail/jdoe.nsf";

        private static Configuration NotesConfiguration()
        {
            var configuration = LegacyWorker.NewConfiguration("legacy-notes", MigrationPlatformExport.LotusNotes);
            configuration.NotesAdminUsername = "Admin/Acme";
            configuration.NotesAdminPassword = "secret";
            return configuration;
        }

        private static object Item(string name, string type, params object[] values) => new { Name = name, Type = type, Values = values };

        private static void WriteDatabase(string standIn, string[] subjects, string meeting)
        {
            var folder = Path.Combine(standIn, "Domino", Server.Replace('/', '_'), DatabasePath);
            Directory.CreateDirectory(Path.Combine(folder, "documents"));
            Directory.CreateDirectory(Path.Combine(folder, "mime"));
            var now = DateTime.UtcNow.Date.AddHours(9);
            var mailIds = new List<string>();
            for (var i = 0; i < subjects.Length; i++)
            {
                var id = Guid.NewGuid().ToString("N").ToUpperInvariant();
                var date = now.AddDays(-i - 1);
                var messageId = "<" + id + "@source.test>";
                File.WriteAllText(Path.Combine(folder, "mime", id + ".eml"),
                    "From: Sender <sender@source.test>\r\nTo: John Doe <jdoe@source.test>\r\nSubject: " + subjects[i] +
                    "\r\nDate: " + date.ToString("r") + "\r\nMessage-ID: " + messageId +
                    "\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nBody of " + subjects[i] + "\r\n");
                var document = new
                {
                    UniversalID = id,
                    Created = date,
                    LastModified = date,
                    Items = new[]
                    {
                        Item("Form", "TEXT", "Memo"),
                        Item("Subject", "TEXT", subjects[i]),
                        Item("From", "NAMES", "Sender <sender@source.test>"),
                        Item("SendTo", "NAMES", "John Doe/Acme"),
                        Item("PostedDate", "DATETIMES", date),
                        Item("DeliveredDate", "DATETIMES", date),
                        Item("$MessageID", "TEXT", messageId),
                    },
                    Mime = new Dictionary<string, string> { ["Body"] = "mime/" + id + ".eml" },
                };
                File.WriteAllText(Path.Combine(folder, "documents", id + ".json"), JsonConvert.SerializeObject(document));
                mailIds.Add(id);
            }

            var appointmentId = Guid.NewGuid().ToString("N").ToUpperInvariant();
            var start = now.AddDays(2);
            File.WriteAllText(Path.Combine(folder, "documents", appointmentId + ".json"), JsonConvert.SerializeObject(new
            {
                UniversalID = appointmentId,
                Created = now.AddDays(-1),
                LastModified = now.AddDays(-1),
                Items = new[]
                {
                    Item("Form", "TEXT", "Appointment"),
                    Item("AppointmentType", "TEXT", "3"),
                    Item("Subject", "TEXT", meeting),
                    Item("Chair", "NAMES", "John Doe/Acme"),
                    Item("StartDateTime", "DATETIMES", start),
                    Item("EndDateTime", "DATETIMES", start.AddHours(1)),
                    Item("StartDate", "DATETIMES", start),
                    Item("EndDate", "DATETIMES", start.AddHours(1)),
                    Item("CalendarDateTime", "DATETIMES", start),
                    Item("Location", "TEXT", "Room 1"),
                    Item("$PublicAccess", "TEXT", "1"),
                    Item("ApptUNID", "TEXT", appointmentId),
                },
            }));

            File.WriteAllText(Path.Combine(folder, "database.json"), JsonConvert.SerializeObject(new
            {
                Title = "John Doe",
                ReplicaID = "85257F0000ABCDEF",
                Views = new object[]
                {
                    new { Name = "($Inbox)", Aliases = "Inbox", IsFolder = true, Documents = mailIds },
                    new { Name = "($Calendar)", Aliases = "Calendar", IsCalendar = true, Documents = new[] { appointmentId } },
                    new { Name = "($All)", Documents = mailIds.Concat(new[] { appointmentId }).ToList() },
                },
            }));
        }

        private static void AddNotesUser(Configuration configuration, string exportName, string importName, string databasePath)
        {
            var user = LegacyWorker.AddUser(configuration, exportName, importName);
            user.ObjectType = UserType.MAILDATABASE;
            user.ArchivePath = databasePath;
        }

        [Fact]
        public void Worker_MigratesANotesMailDatabaseIntoTheExchangeStandIn()
        {
            using (var worker = new LegacyWorker("notes"))
            {
                var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
                var subjects = new[] { "Notes one " + tag, "Notes two " + tag, "Notes three " + tag };
                WriteDatabase(worker.StandIn, subjects, "Notes meeting " + tag);
                var configuration = NotesConfiguration();
                AddNotesUser(configuration, "John Doe/Acme", "jdoe-notes@target.test", Server + "!!" + DatabasePath);

                var status = worker.Run(configuration, "jdoe-notes@target.test");

                Assert.Equal(ResultStatus.Success, status);
                var stored = worker.TargetMailbox("jdoe-notes@target.test");
                Assert.All(subjects, s => Assert.Contains(s, stored));
                Assert.Contains("Notes meeting " + tag, stored);
            }
        }

        [Fact]
        public void Worker_UnknownNotesDatabase_FailsAsTheExporterReportsIt()
        {
            using (var worker = new LegacyWorker("notes-unknown"))
            {
                var configuration = NotesConfiguration();
                AddNotesUser(configuration, "Nobody/Acme", "nobody-notes@target.test", "nobody.nsf");

                var status = worker.Run(configuration, "nobody-notes@target.test");

                Assert.NotEqual(ResultStatus.Success, status);
            }
        }
    }
}
