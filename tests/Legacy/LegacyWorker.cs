using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.MigrationWorker.Utils;

namespace Tests.Legacy
{
    /// <summary>
    /// Runs the worker's own path (WorkerOptions -> DIRegistration.Build -> Program.RunMigration ->
    /// MigrationRunner.RunExport -> the legacy exporter -> import monitor) for one user, with the
    /// source stand-in's data and the Exchange target's stand-in store under one temporary
    /// STANDIN_DATA_FOLDER. The user is a resource mailbox, which the licence rule does not count.
    /// </summary>
    internal sealed class LegacyWorker : IDisposable
    {
        private readonly string _previousStandIn = Environment.GetEnvironmentVariable("STANDIN_DATA_FOLDER");

        public LegacyWorker(string name)
        {
            Folder = Path.Combine(Path.GetTempPath(), "legacy-" + name + "-" + Guid.NewGuid().ToString("N"));
            StandIn = Path.Combine(Folder, "standin");
            Directory.CreateDirectory(StandIn);
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", StandIn);
        }

        public string Folder { get; }

        public string StandIn { get; }

        /// <summary>A configuration for the Exchange target stand-in, filled in by the caller for the source.</summary>
        public static Configuration NewConfiguration(string name, MigrationPlatformExport source) => new Configuration
        {
            ConfigurationName = name,
            MigrationPlatform = source,
            MigrationPlatformImport = MigrationPlatformImport.Exchange2016,
            ExchangeWsDirectEWSUrl = "https://127.0.0.1/EWS/Exchange.asmx",
            ExchangeWsTestUserName = "admin@target.test",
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
            if (configuration.UserConfigurations == null)
                configuration.UserConfigurations = new List<UserConfiguration>();
            configuration.UserConfigurations.Add(user);
            return user;
        }

        /// <summary>Saves the configuration and runs the worker for the user, as its command line does.</summary>
        public ResultStatus Run(Configuration configuration, string importName)
        {
            var file = Path.Combine(Folder, configuration.ConfigurationName + ".xml");
            configuration.Save(file);
            var args = new[] { "/File:" + file, "/Name:" + importName };
            var options = new WorkerOptions();
            options.ParseArgs(args);
            return Program.RunMigration(args, DIRegistration.Build(options));
        }

        /// <summary>Everything the Exchange stand-in stored for the mailbox, as text.</summary>
        public string TargetMailbox(string importName)
        {
            var mailbox = Path.Combine(StandIn, "Exchange", "mailboxes", importName);
            return Directory.Exists(mailbox)
                ? string.Join("\n", Directory.GetFiles(mailbox, "*", SearchOption.AllDirectories).Select(File.ReadAllText))
                : string.Empty;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_DATA_FOLDER", _previousStandIn);
        }
    }
}
