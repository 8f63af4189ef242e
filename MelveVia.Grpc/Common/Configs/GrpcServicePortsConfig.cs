using System.Configuration;

namespace MelveVia.Grpc.Common.Configs
{
    /// <summary>
    /// The TCP ports of the gRPC channel, read from the "GrpcServicePortsConfig" section of the
    /// program's configuration file. A port left out keeps its default.
    /// </summary>
    public class GrpcServicePortsConfig : ConfigurationSection
    {
        public const string SectionName = "GrpcServicePortsConfig";

        [ConfigurationProperty("PrimaryServicePort", DefaultValue = 5001)]
        public int PrimaryServicePort
        {
            get => (int)this["PrimaryServicePort"];
            set => this["PrimaryServicePort"] = value;
        }

        [ConfigurationProperty("SecondaryServicePort", DefaultValue = 5002)]
        public int SecondaryServicePort
        {
            get => (int)this["SecondaryServicePort"];
            set => this["SecondaryServicePort"] = value;
        }

        [ConfigurationProperty("ResultsLogsServicePort", DefaultValue = 5003)]
        public int ResultsLogsServicePort
        {
            get => (int)this["ResultsLogsServicePort"];
            set => this["ResultsLogsServicePort"] = value;
        }

        /// <summary>
        /// The port on which the web portal receives the services' events.
        /// </summary>
        [ConfigurationProperty("WebServicePort", DefaultValue = 5004)]
        public int WebServicePort
        {
            get => (int)this["WebServicePort"];
            set => this["WebServicePort"] = value;
        }

        /// <summary>
        /// Seconds a call may take before it fails with DeadlineExceeded.
        /// </summary>
        [ConfigurationProperty("CallDeadlineSeconds", DefaultValue = 120)]
        public int CallDeadlineSeconds
        {
            get => (int)this["CallDeadlineSeconds"];
            set => this["CallDeadlineSeconds"] = value;
        }

        /// <summary>
        /// The section of the running program's configuration file, or the defaults when it has none.
        /// </summary>
        public static GrpcServicePortsConfig Load()
        {
            GrpcServicePortsConfig section = null;
            try
            {
                section = ConfigurationManager.GetSection(SectionName) as GrpcServicePortsConfig;
            }
            catch (ConfigurationErrorsException)
            {
                // A malformed section falls back to the defaults like a missing one.
            }

            return section ?? new GrpcServicePortsConfig();
        }
    }
}
