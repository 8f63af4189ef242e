using System.Text;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Gmail.v1;
using Google.Apis.LocalStandIn;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using Google.Apis.Tasks.v1;
using Google.GData.Apps.Migration;
using Google.GData.Extensions.Apps;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Tests.Core;
using Tests.Programs;

namespace Tests.Google
{
    /// <summary>
    /// W2: the Google Workspace source (049 GoogleUserExporter, the Gmail API stand-in of stubs/Google.Apis.Services
    /// keeping users and messages in a folder that GOOGLE_STANDIN_ROOT names) through the worker into the Amazon S3
    /// target (the s3rver that .ci/run starts), and W3's upload into the Gmail stand-in. The service account signs
    /// in with a P12 key made here; Google sign-in is the stand-in's. The migrated user goes to an alias, which the
    /// licence rule does not count.
    /// </summary>
    [Collection("Google stand-in")]  // one stand-in folder (LocalStandInSettings.Root) per process at a time
    public class GoogleWorkerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "google-w2-" + Guid.NewGuid().ToString("N"));
        private readonly string _bucket = "google-w2-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public GoogleWorkerTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// A Google Workspace source (accounts ann and admin, kept in the stand-in folder under the given
        /// folder) signed in by a service account with a P12 key (no JSON key).
        /// </summary>
        internal static Configuration GoogleSource(string folder, string testUser)
        {
            LocalStandInSettings.Root = Path.Combine(folder, "google");
            foreach (var account in new[] { "ann@source.test", "admin@source.test" })
            {
                new DirectoryService().Users.Insert(new global::Google.Apis.Admin.Directory.directory_v1.Data.User { PrimaryEmail = account, IsAdmin = account.StartsWith("admin") }).Execute();
            }
            string key = Path.Combine(folder, "migrator.p12");
            File.WriteAllBytes(key, SelfSignedPfx("migrator"));
            return new Configuration
            {
                ConfigurationName = "google-w2",
                MigrationPlatform = MigrationPlatformExport.GoogleAppsMigration,
                GoogleExportDomain = "source.test",
                GoogleExportAdminName = "admin@source.test",
                GoogleExportTestName = testUser,
                ExportGoogleServiceAccountEmail = "migrator@source.iam.test",
                GoogleExportAuthenticationMethod = GoogleAuthenticationMethod.Certificate,
                ExportGoogleCertificatePath = key,
                ExportGoogleJsonPath = string.Empty,
                GMailTimeout = 60000,
                EmailFromDate = new DateTime(2000, 1, 1),
                EmailToDate = DateTime.UtcNow.AddDays(1),
            };
        }

        /// <summary>The Gmail target (accounts user and admin of target.test in the stand-in) on the source's configuration,
        /// signed in with the source's P12 key in the folder.</summary>
        internal static Configuration GmailTarget(Configuration configuration, string folder, string user)
        {
            foreach (var account in new[] { user, "admin@target.test" })
            {
                new DirectoryService().Users.Insert(new global::Google.Apis.Admin.Directory.directory_v1.Data.User { PrimaryEmail = account, IsAdmin = account.StartsWith("admin") }).Execute();
            }
            configuration.MigrationPlatformImport = MigrationPlatformImport.GoogleApps;
            configuration.GMailDomain = "target.test";
            configuration.GMailAdminName = "admin@target.test";
            configuration.ImportGoogleServiceAccountEmail = "migrator@target.iam.test";
            configuration.GoogleImportAuthenticationMethod = GoogleAuthenticationMethod.Certificate;
            configuration.ImportGoogleCertificatePath = Path.Combine(folder, "migrator.p12");
            configuration.ImportGoogleJsonPath = string.Empty;
            return configuration;
        }

        /// <summary>A Google client initializer that acts for the given account (as the product's service account sign-in does).</summary>
        private static global::Google.Apis.Services.BaseClientService.Initializer SignedIn(string user)
            => new global::Google.Apis.Services.BaseClientService.Initializer
            {
                HttpClientInitializer = new mireza.Migration.Google.Auth.CredentialHttpInitializer(new mireza.Migration.Google.Auth.ServiceAccountCredentialArguments { UserId = user })
            };

        /// <summary>A new RSA key with a self-signed certificate for the given name, as PKCS#12 without a
        /// password (also the desktop console test's HTTPS stand-in certificate).</summary>
        internal static byte[] SelfSignedPfx(string commonName)
        {
            var generator = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            generator.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 2048));
            var pair = generator.GenerateKeyPair();
            var name = new Org.BouncyCastle.Asn1.X509.X509Name("CN=" + commonName);
            var certificate = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            certificate.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
            certificate.SetIssuerDN(name);
            certificate.SetSubjectDN(name);
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(30));
            certificate.SetPublicKey(pair.Public);
            var store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(commonName, new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(pair.Private),
                new[] { new Org.BouncyCastle.Pkcs.X509CertificateEntry(certificate.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA256WITHRSA", pair.Private))) });
            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, new char[0], new Org.BouncyCastle.Security.SecureRandom());
                return pfx.ToArray();
            }
        }

        /// <summary>Three messages in ann's inbox of the Gmail stand-in; returns their subjects.</summary>
        private static List<string> InsertGmail(string prefix)
        {
            var subjects = Enumerable.Range(1, 3).Select(i => $"{prefix} {i} {Guid.NewGuid():N}").ToList();
            var gmail = new GmailService();
            foreach (var subject in subjects)
            {
                string mime = $"From: sender@source.test\r\nTo: ann@source.test\r\nSubject: {subject}\r\nDate: Mon, 07 Dec 2026 10:00:00 +0000\r\nMessage-ID: <{Guid.NewGuid():N}@source.test>\r\n\r\nmoved by the worker\r\n";
                string raw = Convert.ToBase64String(Encoding.UTF8.GetBytes(mime)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                gmail.Users.Messages.Insert(new global::Google.Apis.Gmail.v1.Data.Message { Raw = raw, LabelIds = new[] { "INBOX" } }, "ann@source.test").Execute();
            }
            return subjects;
        }

        /// <summary>S1 Google Workspace: the scanner's mail scan of a user (Gmail API discovery) counts its mail.</summary>
        [Fact]
        public void Mail_scan_of_a_google_user_counts_its_gmail()
        {
            var configuration = GoogleSource(_folder, "ann@source.test");
            var subjects = InsertGmail("S1 Gmail");
            configuration.ApplicationName = "scan-" + Guid.NewGuid().ToString("N").Substring(0, 8);

            var row = ScannerTests.ScanMail(_folder, configuration, "GoogleApps", new { ItemKey = Guid.NewGuid(), ExportUserName = "ann@source.test", ExportType = "User", ImportUserName = "ann@target.test", ScanEmails = true },
                new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root });
            Assert.Equal((long)subjects.Count, Convert.ToInt64(row["TotalEmails"]));
        }

        [Fact]
        public void Worker_MigratesTheGmailOfAGoogleUserIntoTheS3Target()
        {
            var configuration = GoogleSource(_folder, "ann@source.test");
            var subjects = InsertGmail("W2 Gmail");

            configuration.MigrationPlatformImport = MigrationPlatformImport.AmazonStorage;
            configuration.AmazonStorageAccessKeyImport = WorkerTests.S3Key;
            configuration.AmazonStorageSecretKeyImport = WorkerTests.S3Key;
            configuration.AmazonStorageBucketRegionImport = "eu-west-1";
            configuration.AmazonStorageBucketNameImport = _bucket;
            configuration.AmazonStorageDomainNameImport = "target.test";
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ObjectType = UserType.Alias,
                ExportObjectType = UserType.User,
                ExportName = "ann@source.test",
                ImportName = "ann@target.test",
                ProcessUser = true,
                ProcessMail = true,
            });
            string file = Path.Combine(_folder, "google-w2.xml");
            configuration.Save(file);

            var run = ProgramProcess.Run(ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe"), $"\"/File:{file}\" \"/Name:ann@target.test\"",
                new Dictionary<string, string> { ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url, ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root }, 600000);

            Assert.True((int)ResultStatus.Success == run.ExitCode, $"exit code {run.ExitCode}: {run.Output}");
            string target = WorkerTests.TargetBucket(_bucket);
            Assert.All(subjects, subject => Assert.Contains(subject, target));
        }

        /// <summary>
        /// W3, the Gmail target's upload (GoogleMailService.SendIndividualMail, which GmailImporter runs for the
        /// Gmail import monitor): the messages land in the target mailbox with their labels and read back whole.
        /// A whole worker run into the Gmail target stops before this step, in ItemExporterBase.PostProcessMessage:
        /// InternalMailMessage.MessageId reads its header through a hidden string, which is empty here.
        /// </summary>
        [Fact]
        public void GmailTarget_UploadedMessagesAreReadBackFromTheMailbox()
        {
            var configuration = GmailTarget(GoogleSource(_folder, "ann@source.test"), _folder, "bob@target.test");
            var target = new GoogleMailService(configuration, "admin@target.test", "bob@target.test", "bob", mireza.Migration.Core.Enums.Direction.Import);
            var bob = new GmailService(SignedIn("bob@target.test"));

            var subjects = Enumerable.Range(1, 2).Select(i => $"W3 Gmail {i} {Guid.NewGuid():N}").ToList();
            foreach (var subject in subjects)
            {
                string mime = $"From: sender@source.test\r\nTo: bob@target.test\r\nSubject: {subject}\r\nMessage-ID: <{Guid.NewGuid():N}@source.test>\r\n\r\nmoved to Gmail\r\n";
                using (var message = new GMailMessage(Guid.NewGuid().ToString("N"), mime.Length) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(mime)), MailItem = new MailItemEntry() })
                {
                    message.MailItem.MailItemProperties.Add(MailItemPropertyElement.INBOX);
                    Assert.Equal(200, target.SendIndividualMail(message, bob, null).Code);
                }
            }

            var read = bob.Users.Messages.List("bob@target.test").Execute().Messages.Select(m =>
            {
                var get = bob.Users.Messages.Get("bob@target.test", m.Id);
                get.Format = global::Google.Apis.Gmail.v1.UsersResource.MessagesResource.GetRequest.FormatEnum.Raw;
                var message = get.Execute();
                Assert.Contains("INBOX", message.LabelIds);
                string raw = message.Raw.Replace('-', '+').Replace('_', '/');
                return Encoding.UTF8.GetString(Convert.FromBase64String(raw.PadRight((raw.Length + 3) / 4 * 4, '=')));
            }).ToList();
            Assert.All(subjects, subject => Assert.Single(read, text => text.Contains("Subject: " + subject)));
        }

        /// <summary>
        /// W3, the Gmail target's out-of-office (GMailSettingsService.UpdateOutOfOffice, which the user settings
        /// import runs): a reply to all senders is stored without restriction, a reply to known senders for contacts only.
        /// </summary>
        [Fact]
        public void GmailTarget_OutOfOfficeAudienceSetsTheVacationRestrictions()
        {
            var configuration = GmailTarget(GoogleSource(_folder, "ann@source.test"), _folder, "bob@target.test");
            var settings = new GMailSettingsService(configuration, false);
            var bob = new GmailService(SignedIn("bob@target.test"));
            foreach (var (audience, contactsOnly) in new[] { (InternalOutOfOffice.ExternalAudience.All, false), (InternalOutOfOffice.ExternalAudience.Known, true) })
            {
                settings.UpdateOutOfOffice("bob@target.test", new InternalOutOfOffice(configuration)
                    { State = InternalOutOfOffice.OutOfOfficeState.Enabled, Audience = audience, Subject = "Away", InternalReply = "back soon" });
                var vacation = bob.Users.Settings.GetVacation("bob@target.test").Execute();
                Assert.Equal((true, contactsOnly, false), (vacation.EnableAutoReply, vacation.RestrictToContacts, vacation.RestrictToDomain));
            }
        }

        /// <summary>
        /// W3, the Gmail import monitor's contacts (on by default) with address book groups: a worker run from a PST file
        /// (072, the Independentsoft.Pst stand-in) with an address book folder of two contacts into bob's Gmail creates the
        /// address book as a contact group of bob (ContactsBatchImporter, tagged with its mapping id) and the contacts in it
        /// (GoogleContactImporter, which reads the group memberships ordered by GroupId). The PST holds no mail. The user is
        /// a mailbox, which the licence rule does not count.
        /// </summary>
        [Fact]
        public void Worker_ImportsTheContactsAndAddressBookGroupOfAPstIntoTheGmailTarget()
        {
            var configuration = GmailTarget(GoogleSource(_folder, "ann@source.test"), _folder, "bob@target.test");
            var names = new[] { "Carl", "Dora" }.Select(name => $"{name}{Guid.NewGuid():N}".Substring(0, 16)).ToList();
            var pst = new Independentsoft.Pst.PstFile();
            var friends = new Independentsoft.Pst.Folder { Id = 11, DisplayName = "Friends" };
            foreach (var name in names)
            {
                friends.Items.Add(new Independentsoft.Pst.Contact { Id = 12 + friends.Items.Count, MessageClass = "IPM.Contact", GivenName = name, Surname = "Friend", Email1Address = name.ToLowerInvariant() + "@friends.test" });
            }
            pst.MailboxRoot.Folders.Add(friends);
            string pstPath = Path.Combine(_folder, "contacts.pst");
            pst.Save(pstPath);

            configuration.MigrationPlatform = MigrationPlatformExport.Pst;
            configuration.PstEncoding = "utf-8";
            configuration.CreateAddressBookGroups = true;
            Connectors.CloudSourcesTests.RunWorker(configuration, "pst-owner", "bob@target.test", _folder, "gmail-w3.xml",
                new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root },
                user => { user.ProcessCalendar = false; user.ArchivePath = pstPath; });
            var bob = new PeopleServiceService(SignedIn("bob@target.test"));
            var group = Assert.Single(bob.ContactGroups.List().Execute().ContactGroups, g => g.Name == "Friends");
            var contacts = bob.People.Connections.List("people/me").Execute().Connections;
            Assert.All(names, name => Assert.Single(contacts, c => c.Names.Any(n => n.GivenName == name)
                && c.Memberships.Any(m => m.ContactGroupMembership?.ContactGroupResourceName == group.ResourceName)));
        }
    

        /// <summary>
        /// W3, the Gmail import monitor's tasks (GoogleUserImporter.ImportTasks, with ProcessTasks on): a worker run from the
        /// GroupWise object API stand-in (038, an account file under STANDIN_DATA_FOLDER/GroupWise) whose checklist holds a task
        /// puts the task into bob's default task list (GoogleTaskImporter, which reads the user's InternalTask rows by UserId).
        /// GroupWise exports the tasks of a mail user (UserType.Mail), which the licence rule does not count. A PST's tasks stop
        /// before this: 072 TaskExporter.BuildItemKey formats each task's id with a hidden string, empty here.
        /// </summary>
        [Fact]
        public void Worker_ImportsTheChecklistTaskOfAGroupWiseUserIntoTheGmailTarget()
        {
            var worker = new Legacy.LegacyWorker("gw-gmail");
            GoogleSource(_folder, "ann@source.test"); // the Google stand-in's folder and the key the target signs in with
            var configuration = GmailTarget(Legacy.GroupWiseWorkerTests.GroupWiseConfiguration(worker), _folder, "bob@target.test");
            string todo = "GW task " + Guid.NewGuid().ToString("N");
            var task = new { ClassName = "GW.MESSAGE.TASK", Subject = new { PlainText = todo }, BodyText = new { PlainText = "from the checklist" },
                CreationDate = DateTime.UtcNow.Date.AddDays(-1), ChecklistDueDate = DateTime.UtcNow.Date.AddDays(3) };
            var checklist = new { Name = "Checklist", ObjType = "CHECKLIST_FOLDER", Messages = new[] { task } };
            Directory.CreateDirectory(Path.Combine(worker.StandIn, "GroupWise"));
            File.WriteAllText(Path.Combine(worker.StandIn, "GroupWise", "jdoe.json"), Newtonsoft.Json.JsonConvert.SerializeObject(
                new { Name = "jdoe", MailBox = new { Name = "Mailbox", ObjType = "MAILBOX_FOLDER", SubFolders = new[] { checklist } } }));

            Connectors.CloudSourcesTests.RunWorker(configuration, "jdoe", "bob@target.test", _folder, "gw-gmail.xml",
                new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = LocalStandInSettings.Root, ["STANDIN_DATA_FOLDER"] = worker.StandIn },
                user => { user.ObjectType = UserType.Mail; user.ProcessMail = false; user.ProcessCalendar = false; user.ProcessContacts = false; user.ProcessTasks = true; });
            var imported = Assert.Single(new TasksService(SignedIn("bob@target.test")).Tasks.List("@default").Execute().Items, t => t.Title == todo);
            Assert.Equal("from the checklist", imported.Notes);
        }
    }
}
