using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using MimeKit;
using Tests.Programs;

namespace Tests.Core
{
    /// <summary>
    /// Job W1: the worker program (mireza.MigrationWorker.exe: WorkerOptions -> DIRegistration.Build ->
    /// Program.RunMigration -> MigrationRunner -> Configuration.Load -> RunExport -> IUserExporter.Process
    /// -> the import monitor from IImportMonitorFactory; exit code = ResultStatus) for one user, from the
    /// IMAP source (the Dovecot that .ci/run starts: IMAP_TEST_PORT, IMAP_TEST_USER, IMAP_TEST_PASSWORD)
    /// into the Amazon S3 target (the s3rver that .ci/run starts: AMAZON_STORAGE_SERVICE_URL). The Exchange
    /// target is not used: its importer names every mail folder through hidden strings (026
    /// ResourceTextLookup), which return no text here. The user is a mailbox, which the licence rule does
    /// not count. The other sources of W2 here (file system 075, mail archive 024, PST 072, Oracle
    /// Communications 037) go into the same target; each run keeps its data under its own ApplicationName.
    /// </summary>
    public class WorkerTests
    {
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("IMAP_TEST_PORT") ?? "10143");
        private static readonly string User = Environment.GetEnvironmentVariable("IMAP_TEST_USER") ?? "conn-user";
        private static readonly string Password = Environment.GetEnvironmentVariable("IMAP_TEST_PASSWORD") ?? "conn-secret";
        internal static readonly string S3Url = Environment.GetEnvironmentVariable("AMAZON_STORAGE_SERVICE_URL") ?? "http://127.0.0.1:4568";

        // the key pair the local S3 server (s3rver) accepts
        internal const string S3Key = "S3RVER";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "core-w1-" + Guid.NewGuid().ToString("N"));
        internal readonly string _bucket = "core-w1-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public WorkerTests()
        {
            Directory.CreateDirectory(_folder);
        }

        private Configuration NewConfiguration(MigrationPlatformExport source, string password)
        {
            return new Configuration
            {
                ConfigurationName = "core-w1",
                ApplicationName = _bucket, // the run's own data folder (results, history, caches) beside other runs of the same user
                MigrationPlatform = source,
                MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
                ImapServerAddress = "127.0.0.1",
                ImapServerPort = Port,
                ImapSSL = false,
                ImapServerConnectTimeout = 10,
                ImapTestName = User,
                ImapTestPassword = password,
                AmazonStorageAccessKeyImport = S3Key,
                AmazonStorageSecretKeyImport = S3Key,
                AmazonStorageBucketRegionImport = "eu-west-1",
                AmazonStorageBucketNameImport = _bucket,
                AmazonStorageDomainNameImport = "target.test",
                EmailToDate = DateTime.UtcNow.AddDays(1),
            };
        }

        private string WriteConfiguration(string importName, string password = null)
        {
            var configuration = NewConfiguration(MigrationPlatformExport.Imap, password ?? Password);
            configuration.ImapAutoMessageIds = true; // messages other tests leave without a Message-ID are keyed, not failed
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ObjectType = UserType.Mailbox,
                ExportName = User,
                ImportName = importName,
                Password = password ?? Password,
                ProcessUser = true,
                ProcessMail = true,
            });
            return Save(configuration);
        }

        private string Save(Configuration configuration)
        {
            var file = Path.Combine(_folder, "core-w1.xml");
            configuration.Save(file);
            return file;
        }

        private (int ExitCode, string Output) RunWorker(string file, string importName) =>
            ProgramProcess.Run(ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe"), $"\"/File:{file}\" \"/Name:{importName}\"",
                new Dictionary<string, string> { ["AMAZON_STORAGE_SERVICE_URL"] = S3Url }, 600000);

        /// <summary>The content of every object the target bucket holds (also read by the legacy worker tests).</summary>
        internal static string TargetBucket(string bucket)
        {
            var config = new AmazonS3Config { ServiceURL = S3Url, ForcePathStyle = true, AuthenticationRegion = "eu-west-1" };
            using (var s3 = new AmazonS3Client(new BasicAWSCredentials(S3Key, S3Key), config))
            {
                var objects = s3.ListObjectsV2Async(new ListObjectsV2Request { BucketName = bucket }).GetAwaiter().GetResult().S3Objects;
                return string.Join("\n", objects.Select(o =>
                {
                    using (var response = s3.GetObjectAsync(bucket, o.Key).GetAwaiter().GetResult())
                    using (var reader = new StreamReader(response.ResponseStream))
                    {
                        return reader.ReadToEnd();
                    }
                }));
            }
        }

        [Fact]
        public void Worker_MigratesOneImapUserIntoTheS3Target()
        {
            // Several messages in two folders: the inbox and a folder made for this run.
            var folderName = "W1-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var subjects = CreateImapFolder(folderName, "W1", true);

            try
            {
                const string importName = "mailbox-w1@target.test";
                var run = RunWorker(WriteConfiguration(importName), importName);

                // Main exits with the ResultStatus of the run (4 for an exception that escapes it).
                Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
                var target = TargetBucket(_bucket);
                Assert.All(subjects, subject => Assert.Contains(subject, target));
            }
            finally
            {
                DeleteImapFolder(folderName);
            }
        }

        /// <summary>
        /// Creates a folder of the Dovecot user and appends two messages to it (and two to the inbox, if asked);
        /// returns their subjects (prefix + a new id). Also used by the Google Cloud Storage worker tests.
        /// </summary>
        internal static List<string> CreateImapFolder(string folderName, string subjectPrefix, bool inboxToo)
        {
            var subjects = new List<string>();
            using (var client = new ImapClient())
            {
                client.Connect("127.0.0.1", Port, SecureSocketOptions.None);
                client.Authenticate(User, Password);
                var second = client.GetFolder(client.PersonalNamespaces[0]).Create(folderName, true);
                foreach (var folder in inboxToo ? new[] { client.Inbox, second } : new[] { second })
                {
                    for (var i = 0; i < 2; i++)
                    {
                        var message = new MimeMessage();
                        message.From.Add(new MailboxAddress("Sender", "sender@source.test"));
                        message.To.Add(new MailboxAddress("Room", User + "@source.test"));
                        message.Subject = subjectPrefix + " " + Guid.NewGuid().ToString("N");
                        message.Body = new TextPart("plain") { Text = "moved by the worker from " + folder.Name };
                        folder.Append(message); // MailKit's extension (namespace MailKit), not LINQ's Enumerable.Append
                        subjects.Add(message.Subject);
                    }
                }
                client.Disconnect(true);
            }
            return subjects;
        }

        /// <summary>
        /// Writes a personal-folders file with the Independentsoft.Pst stand-in: two folders of two messages
        /// each; returns their subjects. Also used by the scanner's PST mail scan test.
        /// </summary>
        internal static List<string> WritePst(string pstPath)
        {
            var subjects = new List<string>();
            var pst = new Independentsoft.Pst.PstFile();
            long id = 10;
            foreach (var name in new[] { "Inbox", "Projects" })
            {
                // No container class: the exporter's folder check compares it with message classes (see report).
                var folder = new Independentsoft.Pst.Folder { Id = ++id, DisplayName = name };
                for (var i = 0; i < 2; i++)
                {
                    var subject = "PST " + Guid.NewGuid().ToString("N");
                    subjects.Add(subject);
                    var at = new DateTime(2026, 12, 12, 9, 0, i, DateTimeKind.Utc);
                    var message = new Independentsoft.Pst.Message
                    {
                        Id = ++id, MessageClass = "IPM.Note", Subject = subject, InternetMessageId = $"<{Guid.NewGuid():N}@source.test>",
                        SenderName = "Sender", SenderEmailAddress = "sender@source.test", Body = "from the PST",
                        ClientSubmitTime = at, MessageDeliveryTime = at, CreationTime = at, LastModificationTime = at,
                    };
                    message.Recipients.Add(new Independentsoft.Pst.Recipient { DisplayName = "Room", EmailAddress = "room@source.test" });
                    folder.Items.Add(message);
                }
                pst.MailboxRoot.Folders.Add(folder);
            }
            pst.Save(pstPath);
            return subjects;
        }

        /// <summary>Deletes a folder that <see cref="CreateImapFolder"/> made.</summary>
        internal static void DeleteImapFolder(string folderName)
        {
            using (var client = new ImapClient())
            {
                client.Connect("127.0.0.1", Port, SecureSocketOptions.None);
                client.Authenticate(User, Password);
                client.GetFolder(client.PersonalNamespaces[0]).GetSubfolder(folderName).Delete();
                client.Disconnect(true);
            }
        }

        [Fact]
        public void Worker_EndsWithTheExporterFailureForAWrongImapPassword()
        {
            const string importName = "mailbox-w1-denied@target.test";
            var run = RunWorker(WriteConfiguration(importName, "not-" + Password), importName);

            // UserExporterBase.ExecuteProcess turns the exporter's failure into UnknownException.
            Assert.True((int)ResultStatus.UnknownException == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
            Assert.Contains("Unable to authenticate", run.Output);
        }

        [Fact]
        public void Worker_MigratesAFolderTreeOfOneUserIntoTheS3Target()
        {
            var share = Path.Combine(_folder, "share");
            var files = new Dictionary<string, string>
            {
                ["a.txt"] = "alpha " + Guid.NewGuid().ToString("N"),
                ["sub/b.txt"] = "beta " + Guid.NewGuid().ToString("N"),
                ["sub/deep/c.txt"] = "gamma " + Guid.NewGuid().ToString("N"),
            };
            foreach (var file in files)
            {
                var path = Path.Combine(share, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value);
            }

            var importName = $"files-{Guid.NewGuid().ToString("N").Substring(0, 8)}@target.test";
            var run = RunWorker(Save(FileShareConfiguration(share, importName)), importName);

            Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
            var target = TargetBucket(_bucket);
            Assert.All(files.Values, content => Assert.Contains(content, target));
        }

        /// <summary>W2 file system (075) with a SharePoint top-level folder: a file keeps its own folder under
        /// the top-level folder in the document record the target holds.</summary>
        [Fact]
        public void Worker_KeepsTheFolderOfAFileUnderTheTopLevelFolder()
        {
            var share = Path.Combine(_folder, "share");
            Directory.CreateDirectory(Path.Combine(share, "sub"));
            File.WriteAllText(Path.Combine(share, "sub", "b.txt"), "beta " + Guid.NewGuid().ToString("N"));

            var importName = $"files-{Guid.NewGuid().ToString("N").Substring(0, 8)}@target.test";
            var configuration = FileShareConfiguration(share, importName);
            configuration.SharePointTopLevelFolder = "Moved";
            var run = RunWorker(Save(configuration), importName);

            Assert.True(TargetBucket(_bucket).Contains("\"Moved/sub\""), $"exit code {run.ExitCode}: {run.Output}");
        }

        /// <summary>The file-system job (075) of one user over the folder share, into the S3 target as importName.</summary>
        private Configuration FileShareConfiguration(string share, string importName)
        {
            var configuration = NewConfiguration(MigrationPlatformExport.FileSystem, Password);
            configuration.DocumentFileSystemSharingType = DocumentEmailSharingType.None; // file ACLs (GetAccessControl) are Windows-only
            configuration.DocumentsFolderExtensions = new List<string> { "*.*", "text/plain" }; // the file pattern, then the MIME type the filter admits
            configuration.DocumentsToDate = DateTime.UtcNow.AddDays(1);
            configuration.DocumentsThreadCount = 2; // 0 would never start a document thread
            configuration.AmazonStorageMaxFileSizeImport = 1 << 20;
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ObjectType = UserType.Mailbox,
                ExportName = "share-owner",
                ImportName = importName,
                ProcessUser = true,
                ProcessMail = false,
                ProcessDocuments = true,
                DocumentsPath = share,
            });
            return configuration;
        }

        /// <summary>W2 file system (075): a subfolder whose write time cannot be read (past the year 9999) is
        /// saved as a folder error, and the files of the other folders still reach the target.</summary>
        [Fact]
        public void Worker_MigratesTheOtherFoldersPastASubfolderWithAnUnreadableTime()
        {
            var share = Path.Combine("/dev/shm", "core-w1-" + Guid.NewGuid().ToString("N")); // tmpfs keeps the time, ext4 would clamp it
            var contents = new[] { "alpha " + Guid.NewGuid().ToString("N"), "beta " + Guid.NewGuid().ToString("N") };
            Directory.CreateDirectory(Path.Combine(share, "sub"));
            Directory.CreateDirectory(Path.Combine(share, "bad"));
            File.WriteAllText(Path.Combine(share, "a.txt"), contents[0]);
            File.WriteAllText(Path.Combine(share, "sub", "b.txt"), contents[1]);
            System.Diagnostics.Process.Start("touch", $"-d @{1L << 40} \"{Path.Combine(share, "bad")}\"").WaitForExit(); // year 36812
            try
            {
                var importName = $"files-{Guid.NewGuid().ToString("N").Substring(0, 8)}@target.test";
                var run = RunWorker(Save(FileShareConfiguration(share, importName)), importName);

                Assert.True((int)ResultStatus.Warning == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
                var target = TargetBucket(_bucket);
                Assert.All(contents, content => Assert.Contains(content, target));
            }
            finally
            {
                Directory.Delete(share, true);
            }
        }

        /// <summary>W2 mail archive (024): mbox files in a folder tree of one group mailbox (not counted by the licence rule).</summary>
        [Fact]
        public void Worker_MigratesAMailArchiveFolderTreeIntoTheS3Target()
        {
            var archive = Path.Combine(_folder, "archive");
            var subjects = new List<string>();
            foreach (var file in new[] { "inbox.mbox", "Projects/projects.mbox" })
            {
                var path = Path.Combine(archive, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var mbox = new System.Text.StringBuilder();
                for (var i = 0; i < 2; i++)
                {
                    var subject = "ARCH " + Guid.NewGuid().ToString("N");
                    subjects.Add(subject);
                    mbox.Append($"From sender@source.test Sat Dec 12 09:00:0{i} 2026\nFrom: Sender <sender@source.test>\nTo: room@source.test\n")
                        .Append($"Subject: {subject}\nDate: Sat, 12 Dec 2026 09:00:0{i} +0000\n\nfrom the archive\n\n");
                }
                File.WriteAllText(path, mbox.ToString());
            }

            var configuration = MailArchiveConfiguration(FileSystemArchiveFormatType.MboxO, archive, out var importName);

            var run = RunWorker(Save(configuration), importName);

            Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
            var target = TargetBucket(_bucket);
            Assert.All(subjects, subject => Assert.Contains(subject, target));
        }

        /// <summary>W2 mail archive (024) in the Content-Length format, whose header counts the body
        /// alone: each message is read whole, so its subject and body reach the target.</summary>
        [Fact]
        public void Worker_MigratesAContentLengthMailArchiveWithWholeMessages()
        {
            var archive = Path.Combine(_folder, "archive");
            Directory.CreateDirectory(archive);
            var expected = new List<string>();
            var mbox = new System.Text.StringBuilder();
            for (var i = 0; i < 2; i++)
            {
                var subject = "ARCH " + Guid.NewGuid().ToString("N");
                var body = "body " + Guid.NewGuid().ToString("N") + "\n";
                expected.Add(subject);
                expected.Add(body.Trim());
                mbox.Append($"From sender@source.test Sat Dec 12 09:00:0{i} 2026\nFrom: Sender <sender@source.test>\nTo: room@source.test\n")
                    .Append($"Subject: {subject}\nDate: Sat, 12 Dec 2026 09:00:0{i} +0000\nContent-Length: {body.Length}\n\n{body}");
            }
            File.WriteAllText(Path.Combine(archive, "inbox.mbox"), mbox.ToString());

            var configuration = MailArchiveConfiguration(FileSystemArchiveFormatType.MboxCL, archive, out var importName);

            RunWorker(Save(configuration), importName);

            var target = TargetBucket(_bucket);
            Assert.All(expected, text => Assert.Contains(text, target));
        }

        /// <summary>W2 mail archive (024) with Migration Folders "Sent Items": of two messages labelled with the
        /// archive's special folder names (Inbox, Drafts, Sent Mail, Trash), only the one labelled Sent Mail reaches the target.</summary>
        [Fact]
        public void Worker_MigratesOnlyTheSentMessagesOfAMailArchiveWithSentItemsOnly()
        {
            var archive = Path.Combine(_folder, "archive");
            Directory.CreateDirectory(archive);
            var inbox = "ARCH " + Guid.NewGuid().ToString("N");
            var sent = "ARCH " + Guid.NewGuid().ToString("N");
            var mbox = new System.Text.StringBuilder();
            foreach (var (subject, label, i) in new[] { (inbox, "Inbox", 0), (sent, "Sent Mail", 1) })
            {
                mbox.Append($"From sender@source.test Sat Dec 12 09:00:0{i} 2026\nFrom: Sender <sender@source.test>\nTo: room@source.test\n")
                    .Append($"Subject: {subject}\nDate: Sat, 12 Dec 2026 09:00:0{i} +0000\nX-Gmail-Labels: {label}\n\nfrom the archive\n\n");
            }
            File.WriteAllText(Path.Combine(archive, "all.mbox"), mbox.ToString());

            var configuration = MailArchiveConfiguration(FileSystemArchiveFormatType.MboxO, archive, out var importName);
            configuration.FileSystemArchiveSpecialFolderNames = new List<string> { "Inbox", "Drafts", "Sent Mail", "Trash" };
            configuration.MigrationFolders = MigrationFolders.SentOnly;

            var run = RunWorker(Save(configuration), importName);

            var target = TargetBucket(_bucket);
            Assert.True(target.Contains(sent), $"exit code {run.ExitCode}: {run.Output}");
            Assert.DoesNotContain(inbox, target);
        }

        /// <summary>A mail archive run of the archive folder for one user; the messages carry no id header of their own.</summary>
        private Configuration MailArchiveConfiguration(FileSystemArchiveFormatType format, string archive, out string importName)
        {
            var configuration = NewConfiguration(MigrationPlatformExport.MailArchive, Password);
            configuration.FileSystemArchiveFormatType = format;
            configuration.FileSystemArchiveAutoMessageIds = true;
            importName = $"archive-{Guid.NewGuid().ToString("N").Substring(0, 8)}@target.test";
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ObjectType = UserType.Group,
                ExportObjectType = UserType.Group,
                ExportName = "archive-owner",
                ImportName = importName,
                ProcessUser = true,
                ProcessMail = true,
                ArchivePath = archive,
            });
            return configuration;
        }

        /// <summary>W2 PST (072): a personal-folders file written by the Independentsoft.Pst stand-in is read back by the exporter.</summary>
        [Fact]
        public void Worker_MigratesAPstFileIntoTheS3Target()
        {
            var pstPath = Path.Combine(_folder, "user.pst");
            var subjects = WritePst(pstPath);

            var configuration = NewConfiguration(MigrationPlatformExport.Pst, Password);
            configuration.PstEncoding = "utf-8";
            configuration.PstIncludeFolderWithMissingContainerClass = true;
            var importName = $"pst-{Guid.NewGuid().ToString("N").Substring(0, 8)}@target.test";
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ObjectType = UserType.Mailbox,
                ExportName = "pst-owner",
                ImportName = importName,
                ProcessUser = true,
                ProcessMail = true,
                ArchivePath = pstPath,
            });

            var run = RunWorker(Save(configuration), importName);

            Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
            var target = TargetBucket(_bucket);
            Assert.All(subjects, subject => Assert.Contains(subject, target));
        }

        /// <summary>
        /// W2 PST with domain replacement for contacts: the contact's main address, which the vCard marks as
        /// preferred, is stored in the S3 target with the target domain (CloudStorageContactImporter.PrepareVCard).
        /// </summary>
        [Fact]
        public void Worker_PstContactOfAReplacedDomain_IsStoredWithTheTargetDomain()
        {
            var name = "carl" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var pstPath = Path.Combine(_folder, "contacts.pst");
            var pst = new Independentsoft.Pst.PstFile();
            var contacts = new Independentsoft.Pst.Folder { Id = 11, DisplayName = "Contacts" };
            contacts.Items.Add(new Independentsoft.Pst.Contact { Id = 12, MessageClass = "IPM.Contact", GivenName = name, Surname = "Friend", Email1Address = name + "@source.test" });
            pst.MailboxRoot.Folders.Add(contacts);
            pst.Save(pstPath);

            var configuration = NewConfiguration(MigrationPlatformExport.Pst, Password);
            configuration.PstEncoding = "utf-8";
            configuration.DomainReplacementContact = true;
            configuration.DomainReplacements = new List<mireza.Common.NameValueStringPair> { new mireza.Common.NameValueStringPair { Name = "@source.test", Value = "@target.test" } };
            var importName = $"pst-{Guid.NewGuid().ToString("N").Substring(0, 8)}@target.test";
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ObjectType = UserType.Mailbox,
                ExportName = "pst-owner",
                ImportName = importName,
                ProcessUser = true,
                ProcessContacts = true,
                ArchivePath = pstPath,
            });

            var run = RunWorker(Save(configuration), importName);

            Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
            Assert.Contains($"EMAIL;TYPE=INTERNET,PREF:{name}@target.test", TargetBucket(_bucket));
        }

        /// <summary>
        /// W2 Oracle Communications (037): the calendars of one user over its CalDAV endpoint, served by a
        /// local stand-in that the setting OracleCommunicationsCalendarEndpoint points at.
        /// </summary>
        [Fact]
        public void Worker_MigratesOracleCommunicationsCalendarsIntoTheS3Target()
        {
            var titles = new[] { "OC " + Guid.NewGuid().ToString("N"), "OC " + Guid.NewGuid().ToString("N") };
            var target = MigrateOracleCommunicationsCalendars(titles.Select((title, i) => "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//stand-in//EN\r\nBEGIN:VEVENT\r\n" +
                $"UID:{Guid.NewGuid():N}\r\nSUMMARY:{title}\r\nDTSTART:20200601T1{i}0000Z\r\nDTEND:20200601T1{i}3000Z\r\nDTSTAMP:20200501T100000Z\r\n" +
                "END:VEVENT\r\nEND:VCALENDAR\r\n").ToArray());
            Assert.All(titles, title => Assert.Contains(title, target));
        }

        /// <summary>
        /// W2 Oracle Communications: an event in a zone that only the calendar's VTIMEZONE defines (UTC-12, an offset
        /// with no zone of its own in TimeZoneUtil.OffsetMap) is moved to UTC by that offset: 10:00 there is 22:00 UTC.
        /// </summary>
        [Fact]
        public void Worker_ConvertsAnOracleCommunicationsEventByTheOffsetOfItsCalendarsTimeZone()
        {
            var title = "OC " + Guid.NewGuid().ToString("N");
            var target = MigrateOracleCommunicationsCalendars("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//stand-in//EN\r\nBEGIN:VTIMEZONE\r\n" +
                "TZID:Dateline Standard Time\r\nBEGIN:STANDARD\r\nDTSTART:16010101T000000\r\nTZOFFSETFROM:-1200\r\nTZOFFSETTO:-1200\r\nEND:STANDARD\r\nEND:VTIMEZONE\r\n" +
                $"BEGIN:VEVENT\r\nUID:{Guid.NewGuid():N}\r\nSUMMARY:{title}\r\nDTSTART;TZID=Dateline Standard Time:20200601T100000\r\n" +
                "DTEND;TZID=Dateline Standard Time:20200601T103000\r\nDTSTAMP:20200501T100000Z\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            var start = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2020, 6, 1, 22, 0, 0), TimeZoneInfo.Local);
            Assert.Contains(title, target);
            Assert.Contains("DTSTART:" + start.ToString("yyyyMMdd'T'HHmmss"), target);
        }

        /// <summary>
        /// W2 Oracle Communications: a server that answers its first request with 500 (037
        /// OracleCommunicationsWebRequestHelper) gets the request again on the retry, and the calendar is migrated.
        /// </summary>
        [Fact]
        public void Worker_RetriesAnOracleCommunicationsRequestThatTheServerFailedOnce()
        {
            var title = "OC " + Guid.NewGuid().ToString("N");
            _ocFailures = 1;
            var target = MigrateOracleCommunicationsCalendars("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//stand-in//EN\r\nBEGIN:VEVENT\r\n" +
                $"UID:{Guid.NewGuid():N}\r\nSUMMARY:{title}\r\nDTSTART:20200601T100000Z\r\nDTEND:20200601T103000Z\r\nDTSTAMP:20200501T100000Z\r\n" +
                "END:VEVENT\r\nEND:VCALENDAR\r\n");
            Assert.Contains(title, target);
        }

        /// <summary>How many requests the Oracle Communications stand-in answers with 500 before it serves its pages.</summary>
        private int _ocFailures;

        /// <summary>Runs the worker on the given calendar files of one user and returns what the target bucket holds.</summary>
        private string MigrateOracleCommunicationsCalendars(params string[] calendars)
        {
            const string user = "oc-user@source.test";
            string Multistatus(string body) => $"<?xml version=\"1.0\"?><multistatus xmlns=\"DAV:\">{body}</multistatus>";
            string Href(string href) => $"<response><href>{href}</href></response>";
            var root = $"/dav/calendars/all/{user}/";
            var pages = new Dictionary<string, string>
            {
                [root] = Multistatus(Href(root) + Href(root + "calendar/")),
                [root + "calendar/"] = Multistatus("<response><href>" + root + "calendar/</href><propstat><prop><displayname>calendar</displayname></prop></propstat></response>"
                                                   + string.Concat(calendars.Select((_, i) => Href(root + $"calendar/{i}.ics")))),
            };
            for (var i = 0; i < calendars.Length; i++)
            {
                pages[root + $"calendar/{i}.ics"] = calendars[i];
            }

            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var standIn = new System.Net.HttpListener())
            {
                standIn.Prefixes.Add($"http://127.0.0.1:{port}/dav/");
                standIn.Start();
                Task.Run(() =>
                {
                    while (standIn.IsListening)
                    {
                        System.Net.HttpListenerContext context;
                        try { context = standIn.GetContext(); } catch { return; }
                        if (_ocFailures > 0)
                        {
                            _ocFailures--;
                            context.Response.StatusCode = 500;
                            context.Response.Close();
                            continue;
                        }
                        var found = pages.TryGetValue(Uri.UnescapeDataString(context.Request.Url.AbsolutePath), out var page);
                        context.Response.StatusCode = found ? 200 : 404;
                        if (found)
                        {
                            var bytes = System.Text.Encoding.UTF8.GetBytes(page);
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        }
                        context.Response.Close();
                    }
                });

                var configuration = NewConfiguration(MigrationPlatformExport.OracleCommunications, Password);
                configuration.OracleCommunicationsCalendarEndpoint = $"http://127.0.0.1:{port}/dav/";
                configuration.OracleCommunicationsCalendarUsername = "oc-admin";
                configuration.OracleCommunicationsCalendarPassword = "oc-secret";
                configuration.AppointmentsToDate = DateTime.UtcNow.AddDays(1);
                var importName = $"oc-{Guid.NewGuid().ToString("N").Substring(0, 8)}@target.test";
                configuration.UserConfigurations.Add(new UserConfiguration(configuration)
                {
                    ObjectType = UserType.Mail,
                    ExportObjectType = UserType.Mail,
                    ExportName = user,
                    ImportName = importName,
                    Password = "oc-user-secret",
                    ProcessUser = true,
                    ProcessMail = false,
                    ProcessContacts = false,
                    ProcessCalendar = true,
                });

                var run = RunWorker(Save(configuration), importName);

                Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
                return TargetBucket(_bucket);
            }
        }

        [Fact]
        public void Worker_EndsWithCodeFourForAMissingConfigurationFile()
        {
            var run = RunWorker(Path.Combine(_folder, "missing.xml"), "nobody@target.test");

            // Configuration.Load throws; Main logs it and exits with 4.
            Assert.True(run.ExitCode == 4, $"exit code {run.ExitCode}: {run.Output}");
            Assert.Contains("missing.xml", run.Output);
        }
    }
}
