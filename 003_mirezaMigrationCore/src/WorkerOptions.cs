/*
 * Holds the settings a worker process takes from its command line. Each property carries an Option
 * attribute whose text describes it to the CommandLineParser base class. Most settings live on the
 * instance, but the skip id, restart flag and desktop flag are static. Those three values are
 * therefore shared by every instance and can be read by code that never sees the parsed object.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;

    /// <summary>
    /// Worker options.
    /// </summary>
    public class WorkerOptions : CommandLineParser
    {
        /// <summary>
        /// The config file
        /// </summary>
        private string file;
        
        /// <summary>
        /// The name.
        /// </summary>
        private string name;
        
        /// <summary>
        /// The process system address book.
        /// </summary>
        private bool processSystemAddressBook;

        /// <summary>
        /// The assembly name.
        /// </summary>
        private string assemblyName;

        /// <summary>
        /// The skip id.
        /// </summary>
        private static string skipId;
        
        /// <summary>
        /// The is restarted.
        /// </summary>
        private static bool isRestarted;
        
        /// <summary>
        /// The is desktop.
        /// </summary>
        private static bool isDesktop;

        /// <summary>
        /// The enable verbose logging
        /// </summary>
        private bool enableTrace;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkerOptions"/> class.
        /// </summary>
        public WorkerOptions()
        {
        }

        /// <summary>
        /// Gets or sets the config file path.
        /// </summary>
        [Option("Specify the path to the configuration file to load")]
        public string File
        {
            get
            {
                // Null until the parser or a caller assigns a path; nothing here checks that the
                // file exists.
                return this.file;
            }

            set
            {
                this.file = value;
            }
        }

        /// <summary>
        /// Gets or sets the name to process.
        /// </summary>
        [Option("The name of the user to process")]
        public string Name
        {
            get
            {
                // Null until set; the value is stored without validation.
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the process system address book.
        /// </summary>
        [Option("Whether to process the system address book")]
        public bool ProcessSystemAddressBook
        {
            get
            {
                // False unless set.
                return this.processSystemAddressBook;
            }

            set
            {
                this.processSystemAddressBook = value;
            }
        }
                
        /// <summary>
        /// Gets or sets the name of the assembly.
        /// </summary>
        [Option("The name of the assembly that started this worker")]
        public string AssemblyName
        {
            get
            {
                // Stored as given; null until set.
                return this.assemblyName;
            }

            set
            {
                this.assemblyName = value;
            }
        }

        /// <summary>
        /// Gets or sets the skip ID.
        /// </summary>
        [Option("An ID to skip in this migration")]
        public static string SkipId
        {
            get
            {
                // There is one value per process rather than one per parsed options object; it is
                // null until set.
                return skipId;
            }

            set
            {
                // A new value replaces the previous one for the whole process, including a value
                // set through an earlier parse.
                skipId = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is restarted.
        /// </summary>        
        [Option("Indicate that the migration has been restarted")]
        public static bool IsRestarted
        {
            get
            {
                // False until set anywhere in the process.
                return isRestarted;
            }

            set
            {
                // Because the flag is static, setting it changes what every reader sees.
                isRestarted = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is desktop.
        /// </summary>
        [Option("If the request is coming from desktop")]        
        public static bool IsDesktop
        {
            get
            {
                // Static like the restart flag, so one value is seen everywhere.
                return isDesktop;
            }

            set
            {
                // A later write overwrites the flag for all readers.
                isDesktop = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable <c>Trace</c> level log.
        /// </summary>        
        [Option("Force 'Trace' level of logging")]
        public bool EnableTrace 
        { 
           get 
           { 
              // False unless set, so the usual logging level applies by default.
              return this.enableTrace; 
           }

           set 
           {
              // Stored only; this class does not change any logging configuration itself.
              this.enableTrace = value; 
           }
        }
    }
}
