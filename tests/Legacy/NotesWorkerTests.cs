using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using Newtonsoft.Json;

namespace Tests.Legacy
{
    /// <summary>
    /// Job W2, Lotus Notes (061 with 013): the worker migrates a resource's bookings in the
    /// resource database of the Domino stand-in (a folder under
    /// STANDIN_DATA_FOLDER/Domino holding database.json and its documents) into the S3 target of job W1.
    /// </summary>
    public class NotesWorkerTests
    {
        private const string Server = "Mail01/Acme";
        private const string ResourceDatabasePath = "resrc.nsf";

        private static Configuration NotesConfiguration(LegacyWorker worker)
        {
            var configuration = worker.NewConfiguration("legacy-notes", MigrationPlatformExport.LotusNotes);
            configuration.NotesAdminUsername = "Admin/Acme";
            configuration.NotesAdminPassword = "secret";
            configuration.NotesMailFormTypes = new List<string> { "Memo", "Reply" }; // the forms the settings list as mail
            return configuration;
        }

        private static object Item(string name, string type, params object[] values) => new { Name = name, Type = type, Values = values };

        /// <summary>A resource reservation database holding one booking of the resource.</summary>
        private static void WriteResourceDatabase(string standIn, string resource, string meeting)
        {
            var folder = Path.Combine(standIn, "Domino", Server.Replace('/', '_'), ResourceDatabasePath);
            Directory.CreateDirectory(Path.Combine(folder, "documents"));
            var id = Guid.NewGuid().ToString("N").ToUpperInvariant();
            var start = DateTime.UtcNow.Date.AddDays(2).AddHours(10);
            File.WriteAllText(Path.Combine(folder, "documents", id + ".json"), JsonConvert.SerializeObject(new
            {
                UniversalID = id,
                Created = start.AddDays(-3),
                LastModified = start.AddDays(-3),
                Items = new[]
                {
                    Item("Form", "TEXT", "Reservation"),
                    Item("Subject", "TEXT", meeting),
                    Item("$Ref", "NAMES", resource),
                    Item("StartDateTime", "DATETIMES", start),
                    Item("EndDateTime", "DATETIMES", start.AddHours(1)),
                    Item("Location", "TEXT", "Room 1"),
                },
            }));
            File.WriteAllText(Path.Combine(folder, "database.json"), JsonConvert.SerializeObject(new
            {
                Title = "Resource Reservations",
                ReplicaID = "85257F0000FEDCBA",
                Views = new object[] { new { Name = "Reservations", Documents = new[] { id } } },
            }));
        }

        private static void AddNotesUser(Configuration configuration, string exportName, string importName, string databasePath)
        {
            var user = LegacyWorker.AddUser(configuration, exportName, importName);
            user.ObjectType = UserType.MAILDATABASE;
            user.ArchivePath = databasePath;
        }

        [Fact]
        public void Worker_MigratesANotesResourceCalendarIntoTheS3Target()
        {
            var worker = new LegacyWorker("notes-resource");
            var meeting = "Notes booking " + Guid.NewGuid().ToString("N").Substring(0, 8);
            WriteResourceDatabase(worker.StandIn, "Room 1/Acme", meeting);
            var configuration = NotesConfiguration(worker);
            configuration.NotesServerAddress = Server;
            configuration.NotesResourceDatabase = ResourceDatabasePath;
            configuration.NotesResourceCalendarView = "Reservations";
            configuration.NotesResourceFormTypes = new List<string> { "Reservation" };
            var user = LegacyWorker.AddUser(configuration, "Room 1/Acme", "room1-notes@target.test");
            user.ExportObjectType = UserType.Resource;
            user.ObjectRef = "Room 1/Acme"; // the $Ref of the bookings that belong to this resource

            var (status, output) = worker.Run(configuration, "room1-notes@target.test");

            Assert.True(ResultStatus.Success == status, output);
            Assert.Contains(meeting, worker.TargetBucket());
        }

        [Fact]
        public void Worker_UnknownNotesDatabase_FailsAsTheExporterReportsIt()
        {
            var worker = new LegacyWorker("notes-unknown");
            var configuration = NotesConfiguration(worker);
            AddNotesUser(configuration, "Nobody/Acme", "nobody-notes@target.test", "nobody.nsf");

            var (status, output) = worker.Run(configuration, "nobody-notes@target.test");

            // UserExporterBase turns the exporter's exception into UnknownException and logs it.
            Assert.True(ResultStatus.UnknownException == status, output);
            Assert.Contains("User migration has failed", output);
        }
    }
}
