/*
 * Holds the options a worker process receives on its command line. Each property's Option
 * attribute supplies its description, and the CommandLineParser base is given the property names.
 * Most options live on the instance, but SkipId, IsRestarted and IsDesktop are static, so one
 * value is shared by the whole process and can be read without a WorkerOptions instance.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;

    public class WorkerOptions : CommandLineParser
    {
        private string fileName;
        private string userName;
        private bool processSystemAddressBook;
        private string assemblyName;
        /// <summary>
        /// Static, unlike the instance options below: setting it through any instance or directly
        /// changes the value for all code in the process.
        /// </summary>
        [Option("An ID to skip in this migration")]
        public static string SkipId { get; set; }
        [Option("Indicate that the migration has been restarted")]
        public static bool IsRestarted { get; set; }
        [Option("If the request is coming from desktop")]
        public static bool IsDesktop { get; set; }
        
        private bool enableTrace;
        private bool progressStatsEnabled;

        private bool isFailureItemsRetryEnabled;

        public WorkerOptions()
        {
        }

        /// <summary>
        /// Path of the configuration file the worker loads; its value is stored without any check
        /// for existence or format.
        /// </summary>
        [Option("Specify the path to the configuration file to load")]
        public string File
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        [Option("The name of the user to process")]
        public string Name
        {
            get { return this.userName; }
            set { this.userName = value; }
        }

        [Option("Whether to process the system address book")]
        public bool ProcessSystemAddressBook
        {
            get { return this.processSystemAddressBook; }
            set { this.processSystemAddressBook = value; }
        }

        [Option("The name of the assembly that started this worker")]
        public string AssemblyName
        {
            get { return this.assemblyName; }
            set { this.assemblyName = value; }
        }
        [Option("Force 'Trace' level of logging")]
        public bool EnableTrace
        {
            get { return this.enableTrace; }
            set { this.enableTrace = value; }
        }

        [Option("Send migration progress stats to Manage service.")]
        public bool ProgressStatsEnabled
        {
            get { return this.progressStatsEnabled; }
            set { this.progressStatsEnabled = value; }
        }
        /// <summary>
        /// The property name adds a "Feature" prefix that its backing field lacks; the property
        /// name is the one the option is known by.
        /// </summary>
        [Option("Control failure items retry feature")]
        public bool FeatureFailureItemsRetryEnabled
        {
            get { return this.isFailureItemsRetryEnabled; }
            set { this.isFailureItemsRetryEnabled = value; }
        }
    }
}
