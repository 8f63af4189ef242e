using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using Tests.Core;
using Tests.Programs;

namespace Tests.Legacy
{
    /// <summary>
    /// Runs the worker program (mireza.MigrationWorker.exe, as the README starts it) for one user from
    /// a legacy source into the Amazon S3 target of job W1 (the s3rver that .ci/run starts), as
    /// tests/Core/WorkerTests.cs does. The source stand-in's data lies under one temporary
    /// STANDIN_DATA_FOLDER. The user is a resource mailbox, which the licence rule does not count.
    /// </summary>
    internal sealed class LegacyWorker
    {
        public LegacyWorker(string name)
        {
            Folder = Path.Combine(Path.GetTempPath(), "legacy-" + name + "-" + Guid.NewGuid().ToString("N"));
            StandIn = Path.Combine(Folder, "standin");
            Bucket = "legacy-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Directory.CreateDirectory(StandIn);
        }

        public string Folder { get; }

        public string StandIn { get; }

        public string Bucket { get; }

        /// <summary>A configuration for the S3 target, filled in by the caller for the source.</summary>
        public Configuration NewConfiguration(string name, MigrationPlatformExport source) => new Configuration
        {
            ConfigurationName = name,
            MigrationPlatform = source,
            MigrationPlatformImport = MigrationPlatformImport.AmazonStorage,
            AmazonStorageAccessKeyImport = WorkerTests.S3Key,
            AmazonStorageSecretKeyImport = WorkerTests.S3Key,
            AmazonStorageBucketRegionImport = "eu-west-1",
            AmazonStorageBucketNameImport = Bucket,
            AmazonStorageDomainNameImport = "target.test",
            EmailFromDate = new DateTime(2000, 1, 1),
            EmailToDate = DateTime.UtcNow.AddDays(1),
            AppointmentsFromDate = new DateTime(2000, 1, 1),
            AppointmentsToDate = DateTime.UtcNow.AddYears(1),
        };

        public static UserConfiguration AddUser(Configuration configuration, string exportName, string importName)
        {
            var user = new UserConfiguration(configuration)
            {
                ObjectType = UserType.Resource,
                ExportObjectType = UserType.User,
                ExportName = exportName,
                ImportName = importName,
                ProcessUser = true,
                ProcessMail = true,
                ProcessCalendar = true,
            };
            configuration.UserConfigurations.Add(user);
            return user;
        }

        /// <summary>Saves the configuration and runs the worker program for the user; returns its exit code.</summary>
        public (ResultStatus Status, string Output) Run(Configuration configuration, string importName)
        {
            var file = Path.Combine(Folder, configuration.ConfigurationName + ".xml");
            configuration.Save(file);
            var run = ProgramProcess.Run(ProgramProcess.Find("Worker", "mireza.MigrationWorker.exe"), $"\"/File:{file}\" \"/Name:{importName}\"",
                new Dictionary<string, string> { ["STANDIN_DATA_FOLDER"] = StandIn, ["AMAZON_STORAGE_SERVICE_URL"] = WorkerTests.S3Url }, 600000);
            return ((ResultStatus)run.ExitCode, run.Output);
        }

        /// <summary>Everything the S3 target holds, as text (empty when the worker made no bucket).</summary>
        public string TargetBucket()
        {
            try
            {
                return WorkerTests.TargetBucket(Bucket);
            }
            catch (Amazon.S3.AmazonS3Exception e) when (e.ErrorCode == "NoSuchBucket")
            {
                return string.Empty;
            }
        }
    }
}
