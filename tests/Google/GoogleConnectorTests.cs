using System.Text;
using Google.Apis.Forms.v1.Data;
using ICSharpCode.SharpZipLib.Zip;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using mireza.Migration.Google.Export;
using mireza.Migration.Google.Takeout;

namespace Tests.Google
{
    /// <summary>
    /// The Google connector (049) through its own classes: the Takeout source's archive extraction
    /// (SharpZipLib) and the streaming decoder the Gmail source's raw download rests on.
    /// </summary>
    public class GoogleConnectorTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "google-" + Guid.NewGuid().ToString("N"));

        public GoogleConnectorTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>Takeout's bucket is not read here: the extraction step gets no storage call.</summary>
        private sealed class NoBucket : IGoogleStorageService
        {
            public bool CreateBucket(string projectId, string bucketName) => throw new InvalidOperationException();
            public bool UploadFile(string bucketName, string bucketFileName, string contentType, Stream stream) => throw new InvalidOperationException();
            public void DownloadFile(string bucketName, string objectName, Stream stream) => throw new InvalidOperationException();
            public void DownloadFileAndLogProgress(string bucketName, string objectName, Stream stream) => throw new InvalidOperationException();
        }

        [Fact]
        public void TakeoutArchive_EntriesAreExtractedEncryptedAndReadBack()
        {
            string mbox = "From 1234@xxx Mon Dec 07 10:00:00 +0000 2026\r\nX-Gmail-Labels: Inbox\r\nSubject: Takeout mail\r\n\r\nbody\r\n";
            string document = "Drive file kept by Takeout";
            string archive = Path.Combine(_folder, "takeout-20261207T100000Z-001.zip");
            using (var zip = new ZipOutputStream(File.Create(archive)))
            {
                foreach (var (name, text) in new[] { ("Takeout/Mail/All mail Including Spam and Trash.mbox", mbox), ("Takeout/Drive/Plans/notes.txt", document) })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                    zip.CloseEntry();
                }
            }

            var configuration = new Configuration { ConfigurationName = "google-takeout", MigrationPlatform = MigrationPlatformExport.GoogleTakeout };
            FolderStructure.CreateRequiredFolders(configuration, false);
            var user = new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann@target.test" };
            var processor = new GoogleTakeoutExportFileProcessorCommon(configuration, user, new NoBucket());

            var read = new Dictionary<string, string>();
            using (var zipFile = new ZipFile(archive))
            {
                foreach (ZipEntry entry in zipFile)
                {
                    using (TakeoutEncryptedExportFile extracted = processor.GetEncryptedExtractedZipStream(zipFile, entry, BackingFileOperation.Delete))
                    {
                        Assert.True(File.Exists(extracted.BackingFilePath));
                        using (var reader = new StreamReader(extracted.Stream, Encoding.UTF8))
                        {
                            read[extracted.Name] = reader.ReadToEnd();
                        }
                    }
                }
            }

            Assert.Equal(mbox, read["Takeout/Mail/All mail Including Spam and Trash.mbox"]);
            Assert.Equal(document, read["Takeout/Drive/Plans/notes.txt"]);
        }

        [Fact]
        public void DriveAclRoles_TheStrongerRoleRanksFirst()
        {
            // The Drive ACL merges (DriveMigrationBase.BuildAclItems, the Drive import) keep the role with the
            // lower rank; every Drive role has its own entry, so the table itself loads.
            var rank = GoogleDriveAclReader.RolePriorityMap;
            Assert.True(rank[Role.FILE_ROLE_ORGANIZER] < rank[Role.FILE_ROLE_WRITER]);
            Assert.True(rank[Role.FILE_ROLE_WRITER] < rank[Role.FILE_ROLE_READER]);
            Assert.Equal(rank[Role.FILE_ROLE_READER], rank[Role.FILE_ROLE_COMMENTER]);
        }

        [Fact]
        public void GmailScopes_FullMailScopeUnlessLimitedScopesAreSet()
        {
            // The Gmail import inserts mail, which the read-only scope refuses; "Use Limited Scopes"
            // is the setting that narrows the scope to read-only.
            var configuration = new Configuration();
            Assert.Equal("https://mail.google.com/", ServiceBase.GetMailScopes(configuration, false));
            configuration.GoogleExportMailLimitedScopes = true;
            Assert.Equal("email profile https://www.googleapis.com/auth/gmail.readonly", ServiceBase.GetMailScopes(configuration, true));
        }

        [Fact]
        public void GmailRawDownload_StreamedBase64UrlBodyDecodesWhole()
        {
            // The Gmail source's download (GoogleMailService.GetEmailMessage) streams the "raw"
            // member of the API's JSON answer through this decoder. The body is longer than the
            // decoder's 3072-character read and uses the URL alphabet ('-' and '_').
            var original = new byte[10000];
            for (int i = 0; i < original.Length; i++) original[i] = (byte)(i * 7 + 251);
            string raw = Convert.ToBase64String(original).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Assert.True(raw.Contains("-") || raw.Contains("_"));
            byte[] json = Encoding.ASCII.GetBytes("{\n  \"raw\": \"" + raw + "\"\n}");

            using (var target = new MemoryStream())
            {
                GoogleMailService.ParseGmailResponseStream(new MemoryStream(json), target);
                Assert.Equal(original, target.ToArray());
            }
        }

        [Fact]
        public void FormExport_ArchiveIsReadableAndEachResponseRowFitsTheHeader()
        {
            // A Drive form is exported as a zip of its template and a CSV of its responses.
            var configuration = new Configuration { ConfigurationName = "google-forms" };
            FolderStructure.CreateRequiredFolders(configuration, false);
            var form = new Form
            {
                Info = new Info { Title = "Survey", DocumentTitle = "Survey" },
                Items = new List<Item> { new Item { Title = "Colour", QuestionItem = new QuestionItem { Question = new Question { QuestionId = "q1" } } } },
            };
            var submitted = new DateTimeOffset(2026, 12, 7, 10, 0, 0, TimeSpan.Zero);
            var responses = new ListFormResponsesResponse
            {
                Responses = new List<FormResponse>
                {
                    new FormResponse
                    {
                        CreateTimeDateTimeOffset = submitted,
                        LastSubmittedTimeDateTimeOffset = submitted,
                        RespondentEmail = "ann@source.test",
                        Answers = new Dictionary<string, Answer> { ["q1"] = new Answer { TextAnswers = new TextAnswers { Answers = new List<TextAnswer> { new TextAnswer { Value = "Blue" } } } } },
                    },
                },
            };

            var copy = new MemoryStream();
            using (Stream exported = GoogleFormExporter.ExportForm(configuration, form, responses))
            {
                exported.CopyTo(copy);
            }

            using (var zip = new ZipFile(copy))
            using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("Survey.formresponses.csv"))))
            {
                string[] lines = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal("Response Number,Response Create Time,Response Last Submit Time,Respondent email,\"Colour\"", lines[0]);
                string day = submitted.UtcDateTime.ToString("d");
                Assert.Equal("1," + day + "," + day + ",ann@source.test,\"Blue\"", lines[1]);
            }
        }
    }
}
