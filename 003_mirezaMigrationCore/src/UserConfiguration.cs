namespace mireza.Migration.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    using mireza.Common;

    using CsvHelper.Configuration.Attributes;

    /// <summary>
    /// A User Mapping Object
    /// </summary>
    /// <seealso cref="System.IComparable" />
    public class UserConfiguration : IComparable
    {
        /// <summary>
        /// Special Instance Used for Equality Tests
        /// </summary>
        private static readonly UserConfiguration Nothing = new UserConfiguration();

        /// <summary>
        /// The parent node identifier
        /// </summary>
        private string parentNodeId;

        /// <summary>
        /// The Remove Invalid Characters Regex
        /// </summary>
        /// <remarks>It removes all of the illegal characters in a path string.</remarks>
        private static Regex removeInvalidChars;

        /// <summary>
        /// The migration configuration.
        /// </summary>
        private Configuration migrationConfiguration;

        /// <summary>
        /// The import name
        /// </summary>
        private string importName = string.Empty;

        /// <summary>
        /// The family name
        /// </summary>
        private string familyName = string.Empty;

        /// <summary>
        /// The given name
        /// </summary>
        private string givenName = string.Empty;

        /// <summary>
        /// The password
        /// </summary>
        private string password = string.Empty;

        /// <summary>
        /// The export name
        /// </summary>
        private string exportName = string.Empty;

        /// <summary>
        /// The documents path
        /// </summary>
        private string documentsPath = string.Empty;

        /// <summary>
        /// The archive path
        /// </summary>
        private string archivePath = string.Empty;

        /// <summary>
        /// The object reference on source providers
        /// </summary>
        private string exportObjectRef = string.Empty;

        /// <summary>
        /// The object reference on destination providers
        /// </summary>
        private string importObjectRef = string.Empty;

        /// <summary>
        /// The groupwise password
        /// </summary>
        private string groupwisePassword = string.Empty;

        /// <summary>
        /// Public Folder Paths
        /// </summary>
        private List<string> publicFolderPaths = new List<string>();

        /// <summary>
        /// The Process User Indicator
        /// </summary>
        private bool processUser = true;

        /// <summary>
        /// The Priority Indicator
        /// </summary>
        private bool isPriority;

        /// <summary>
        /// The node identifier
        /// </summary>
        private string nodeId = Guid.NewGuid().ToString();

        /// <summary>
        /// The Process Mail Indicator
        /// </summary>
        private bool processMail = true;

        /// <summary>
        /// The Process Contacts Indicator
        /// </summary>
        private bool processContacts = true;

        /// <summary>
        /// The Process Calendar Indicator
        /// </summary>
        private bool processCalendar = true;

        /// <summary>
        /// The Process Documents Indicator
        /// </summary>
        private bool processDocuments;

        /// <summary>
        /// The Process Sites Indicator
        /// </summary>
        private bool processSites;

        /// <summary>
        /// The Process Tasks Indicator
        /// </summary>
        private bool processTasks = true;

        /// <summary>
        /// The Process Channels Indicator
        /// </summary>
        private bool processChannels;

        /// <summary>
        /// The Base Archive Path
        /// </summary>
        private string baseArchivePath = string.Empty;

        /// <summary>
        /// The original email
        /// </summary>
        private string originalEmail = string.Empty;

        /// <summary>
        /// The user is suspended
        /// </summary>
        private bool isSuspended;

        /// <summary>
        /// The Export User Type
        /// </summary>
        private UserType exportObjectType;

        /// <summary>
        /// The Import User Type
        /// </summary>
        private UserType objectType;

        /// <summary>
        /// The Pre migration process failed for User or Group
        /// </summary>
        private bool preMigrationStepFail;

        /// <summary>
        /// The Process Notes Indicator
        /// </summary>
        private bool processNotes = true;

        /// <summary>
        /// Static Constructor
        /// </summary>
        static UserConfiguration()
        {
            // Builds a single character class from every character that is invalid in a file name
            // or a path, so one Replace call can swap all of them for a substitute in ImportName.
            const string RegexSearch = "[{0}]";
            string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            removeInvalidChars = new Regex(string.Format(RegexSearch, Regex.Escape(invalidChars)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserConfiguration"/> class.
        /// </summary>
        /// <param name="configuration">The configuration of source data.</param>
        public UserConfiguration(Configuration configuration)
        {
            this.migrationConfiguration = configuration;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserConfiguration"/> class.
        /// </summary>
        public UserConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserConfiguration"/> class.
        /// </summary>
        /// <param name="configuration">The configuration of source data.</param>
        /// <param name="groupItem">The group item.</param>
        /// <exception cref="System.ArgumentNullException">groupItem</exception>
        public UserConfiguration(Configuration configuration, InternalSystemGroup groupItem) : this(configuration)
        {
            // The group must be checked before its fields are read below, because every assignment
            // that follows dereferences it.
            if (groupItem == null)
            {
                throw new ArgumentNullException("groupItem");
            }

            // Both types start as Group and change only when a platform rule below applies, so any
            // other platform combination maps group to group.
            UserType importUserType = UserType.Group;
            UserType exportUserType = UserType.Group;

            // An Office365 import target takes the object type from the group's own ImportUserType
            // instead of plain Group.
            if (this.migrationConfiguration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                exportUserType = groupItem.ImportUserType;
            }

            // An Office365 source takes the export type from the group's ExportUserType; when the
            // same plan imports into Dropbox, the target becomes a TeamDrive regardless of the
            // group's own type.
            if (this.migrationConfiguration.MigrationPlatform == MigrationPlatformExport.Office365)
            {
                importUserType = groupItem.ExportUserType;

                if (this.migrationConfiguration.MigrationPlatformImport == MigrationPlatformImport.Dropbox)
                {
                    exportUserType = UserType.TeamDrive;
                }
            }

            // The types are assigned before the names, because the ExportName and ImportName
            // setters normalise against them. The locals are named the other way round from the
            // properties they fill: importUserType becomes ExportObjectType and exportUserType
            // becomes ObjectType.
            this.ExportObjectType = importUserType;
            this.ObjectType = exportUserType;
            this.ExportName = groupItem.Id;
            this.ImportName = groupItem.ImportId;
            this.GivenName = groupItem.Name;
            this.FamilyName = groupItem.Description;
        }

        /// <summary>
        /// Compares the current instance to another object of the same type and returns an integer that indicates whether the current instance
        /// precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This
        /// instance precedes <paramref name="obj" /> in the sort order. Zero This instance occurs in the same position in the sort order as
        /// <paramref name="obj" />. Greater than zero This instance follows <paramref name="obj" /> in the sort order.
        /// </returns>
        /// <exception cref="System.ArgumentException">Must be of type UserConfiguration</exception>
        public int CompareTo(object obj)
        {
            // A null or a foreign type fails this check and throws, so a mixed list cannot be
            // sorted silently.
            if (obj is UserConfiguration)
            {
                // Entries sort by import object type first, so all entries of one type stay
                // together, then by import name within that type.
                int result = this.ObjectType.CompareTo(((UserConfiguration)obj).ObjectType);
                if (result == 0)
                {
                    // The raw field is compared against the other entry's trimmed property, using
                    // the current culture's string comparison.
                    result = this.importName.CompareTo(((UserConfiguration)obj).ImportName);
                }

                return result;
            }

            throw new ArgumentException("Must be of type UserConfiguration");
        }

        /// <summary>
        /// Gets or sets the public folder paths.
        /// </summary>
        /// <value>The public folder paths.</value>
        [Ignore]
        public List<string> PublicFolderPaths
        {
            get
            {
                return this.publicFolderPaths;
            }

            set
            {
                this.publicFolderPaths = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [process user].
        /// </summary>
        /// <value><c>true</c> if [process user]; otherwise, <c>false</c>.</value>
        [Name("Migrate")]
        [Default(true)]
        public bool ProcessUser
        {
            get
            {
                return this.processUser;
            }

            set
            {
                this.processUser = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is priority].
        /// </summary>
        /// <value><c>true</c> if [is priority]; otherwise, <c>false</c>.</value>
        [Default(false)]
        [Name("Priority")]
        public bool IsPriority
        {
            get
            {
                return this.isPriority;
            }

            set
            {
                this.isPriority = value;
            }
        }

        /// <summary>
        /// Gets or sets the node id.
        /// </summary>
        /// <value>The node id.</value>
        [Default("")]
        [Name("Id")]
        public string NodeId
        {
            get
            {
                return this.nodeId;
            }

            set
            {
                this.nodeId = value;
            }
        }

        /// <summary>
        /// Gets or sets the parent node id.
        /// </summary>
        /// <value>The parent node id.</value>
        [Default(null)]
        public string ParentNodeId
        {
            get
            {
                return this.parentNodeId;
            }

            set
            {
                // Null, empty and whitespace-only input are all stored as null, because the
                // trimmed blank value is not kept. WriteUser then omits the Upn attribute, which
                // matches the null default.
                if (!string.IsNullOrEmpty(value))
                {
                    this.parentNodeId = value.Trim();
                }
                else
                {
                    this.parentNodeId = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the export object type.
        /// </summary>
        /// <value>The type of the export object.</value>
        [Default(UserType.User)]
        public UserType ExportObjectType
        {
            get
            {
                return this.exportObjectType;
            }

            set
            {
                this.exportObjectType = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the import object.
        /// </summary>
        /// <value>The type of the import object.</value>
        [Name("ImportObjectType")]
        [Default(UserType.User)]
        public UserType ObjectType
        {
            get
            {
                return this.objectType;
            }

            set
            {
                this.objectType = value;
            }
        }

        /// <summary>
        /// Gets the name of the export.
        /// </summary>
        /// <value>The name of the export.</value>
        [Default("")]
        public string ExportName
        {
            get
            {
                // The getter trims again, so a value placed in the field without going through the
                // setter still comes back trimmed.
                return this.exportName != null ? this.exportName.Trim() : null;
            }

            set
            {
                if (value != null)
                {
                    if ((this.migrationConfiguration != null && this.migrationConfiguration.MigrationPlatform == MigrationPlatformExport.Scalix)
                        || (this.ObjectType != UserType.User || this.ExportObjectType == UserType.PublicFolder
                            || this.ExportObjectType == UserType.TeamSite || this.ExportObjectType == UserType.TeamDrive))
                    {
                        this.exportName = value.Trim();
                    }
                    else
                    {
                        this.exportName = value.ToLower(CultureInfo.InvariantCulture).Trim();
                    }
                }
                else
                {
                    // Null is stored as an empty string, so WriteUser skips the whole entry for
                    // that value.
                    this.exportName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the name of the import.
        /// </summary>
        /// <value>The name of the import.</value>
        [Default("")]
        public string ImportName
        {
            get
            {
                return this.importName != null ? this.importName.Trim() : null;
            }

            set
            {
                if (value == null)
                {
                    this.importName = string.Empty;
                }
                else
                {
                    // A user's import name is lowercased with the invariant culture, so the result
                    // is the same on every machine locale.
                    if (value != null && this.ObjectType == UserType.User)
                    {
                        this.importName = value.ToLower(CultureInfo.InvariantCulture).Trim();
                    }
                    else
                    {
                        this.importName = value.Trim();
                    }

                    // Ordinary users and groups get file-system-safe names: each invalid path or
                    // file name character becomes "_" and each space becomes "-". For example,
                    // "john doe/x" becomes "john-doe_x".
                    if (!this.ObjectType.Equals(UserType.PublicFolder)
                        && !this.ObjectType.Equals(UserType.TeamSite)
                        && !this.ObjectType.Equals(UserType.UnifiedGroup)
                        && !this.ObjectType.Equals(UserType.Resource)
                        && !this.ObjectType.Equals(UserType.TeamDrive)
                        && !this.ObjectType.Equals(UserType.MicrosoftTeam))
                    {
                        // This runs after the lowercasing above, so a user name is both lowercased
                        // and sanitised.
                        this.importName = removeInvalidChars.Replace(this.importName, "_").Replace(' ', '-');
                    }
                    else
                        if (this.migrationConfiguration != null)
                    {
                        // When Google Apps is the import target, public folders, team sites,
                        // unified groups and teams are sanitised and lowercased as well. Resources
                        // and team drives keep their names unchanged.
                        if (this.migrationConfiguration.MigrationPlatformImport.Equals(MigrationPlatformImport.GoogleApps)
                            && (!this.ObjectType.Equals(UserType.Resource) && !this.ObjectType.Equals(UserType.TeamDrive)))
                        {
                            this.importName = removeInvalidChars.Replace(this.importName, "_").Replace(' ', '-').ToLowerInvariant();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Groupwise password.
        /// </summary>
        /// <value>The Groupwise password.</value>
        [Ignore]
        public string GroupwisePassword
        {
            get
            {
                return this.groupwisePassword != null ? this.groupwisePassword.Trim() : null;
            }

            set
            {
                if (value != null)
                {
                    this.groupwisePassword = value.Trim();
                }
                else
                {
                    this.groupwisePassword = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the given name.
        /// </summary>
        /// <value>The given name.</value>
        [Default("")]
        public string GivenName
        {
            get
            {
                return this.givenName != null ? this.givenName.Trim() : null;
            }

            set
            {
                if (value != null)
                {
                    this.givenName = value.Trim();
                }
                else
                {
                    this.givenName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        [Ignore]
        public string Name
        {
            get
            {
                // This reads the fields, not the trimmed getters, and always inserts a space. An
                // entry with only a given name yields "Alice " with a trailing space.
                return this.givenName + " " + this.familyName;
            }
        }

        /// <summary>
        /// Gets the family name.
        /// </summary>
        /// <value>The family name.</value>
        [Default("")]
        public string FamilyName
        {
            get
            {
                return this.familyName != null ? this.familyName.Trim() : null;
            }

            set
            {
                if (value != null)
                {
                    this.familyName = value.Trim();
                }
                else
                {
                    this.familyName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        [Default("")]
        public string Password
        {
            get
            {
                // The setter stores the value untrimmed, including null; trimming happens only
                // when the value is read.
                return this.password != null ? this.password.Trim() : null;
            }

            set
            {
                this.password = value;
            }
        }

        /// <summary>
        /// Gets the archive path.
        /// </summary>
        /// <value>The archive path.</value>
        [Default("")]
        public string ArchivePath
        {
            get
            {
                return this.archivePath;
            }

            set
            {
                if (value != null)
                {
                    this.archivePath = value.Trim();
                }
                else
                {
                    this.archivePath = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the documents path.
        /// </summary>
        /// <value>The documents path.</value>
        [Default("")]
        public string DocumentsPath
        {
            get
            {
                return this.documentsPath;
            }

            set
            {
                if (value != null)
                {
                    this.documentsPath = value.Trim();
                }
                else
                {
                    this.documentsPath = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process mail].
        /// </summary>
        /// <value><c>true</c> if [process mail]; otherwise, <c>false</c>.</value>
        [Name("MigrateMail")]
        [Default(true)]
        public bool ProcessMail
        {
            get
            {
                return this.processMail;
            }

            set
            {
                this.processMail = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process contacts].
        /// </summary>
        /// <value><c>true</c> if [process contacts]; otherwise, <c>false</c>.</value>
        [Default(true)]
        [Name("MigrateContacts")]
        public bool ProcessContacts
        {
            get
            {
                return this.processContacts;
            }

            set
            {
                this.processContacts = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process calendar].
        /// </summary>
        /// <value><c>true</c> if [process calendar]; otherwise, <c>false</c>.</value>
        [Name("MigrateCalendar")]
        [Default(true)]
        public bool ProcessCalendar
        {
            get
            {
                return this.processCalendar;
            }

            set
            {
                this.processCalendar = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process drive].
        /// </summary>
        /// <value><c>true</c> if [process drive]; otherwise, <c>false</c>.</value>
        [Name("MigrateDrive")]
        [Default(false)]
        public bool ProcessDocuments
        {
            get
            {
                return this.processDocuments;
            }

            set
            {
                this.processDocuments = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process sites].
        /// </summary>
        /// <value><c>true</c> if [process sites]; otherwise, <c>false</c>.</value>
        [Default(false)]
        [Name("MigrateSites")]
        public bool ProcessSites
        {
            get
            {
                return this.processSites;
            }

            set
            {
                this.processSites = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process tasks].
        /// </summary>
        /// <value><c>true</c> if [process tasks]; otherwise, <c>false</c>.</value>
        [Name("MigrateTasks")]
        [Default(false)]
        public bool ProcessTasks
        {
            get
            {
                return this.processTasks;
            }

            set
            {
                this.processTasks = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [process channels].
        /// </summary>
        /// <value><c>true</c> if [process channels]; otherwise, <c>false</c>.</value>
        [Name("MigrateChannels")]
        [Default(false)]
        public bool ProcessChannels
        {
            get
            {
                return this.processChannels;
            }

            set
            {
                this.processChannels = value;
            }
        }

        /// <summary>
        /// Gets the base archive path.
        /// </summary>
        /// <value>The base archive path.</value>
        [Ignore]
        public string BaseArchivePath
        {
            get
            {
                return this.baseArchivePath;
            }

            set
            {
                this.baseArchivePath = value;
            }
        }

        /// <summary>
        /// Gets the original email.
        /// </summary>
        /// <value>The original email.</value>
        [Ignore]
        public string OriginalEmail
        {
            get
            {
                return this.originalEmail;
            }

            set
            {
                this.originalEmail = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is suspended.
        /// </summary>
        /// <value><c>true</c> if this instance is suspended; otherwise, <c>false</c>.</value>
        [Ignore]
        public bool IsSuspended
        {
            get
            {
                return this.isSuspended;
            }

            set
            {
                this.isSuspended = value;
            }
        }

        /// <summary>
        /// Gets the object reference.
        /// </summary>
        /// <value>The object reference.</value>
        [Name("ExportObjectRef")]
        [Default("")]
        public string ObjectRef
        {
            get
            {
                return this.exportObjectRef;
            }

            set
            {
                if (value != null)
                {
                    this.exportObjectRef = value.Trim();
                }
                else
                {
                    this.exportObjectRef = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets the import object reference.
        /// </summary>
        /// <value>The import object reference.</value>
        [Default("")]
        public string ImportObjectRef
        {
            get
            {
                return this.importObjectRef;
            }

            set
            {
                if (value != null)
                {
                    this.importObjectRef = value.Trim();
                }
                else
                {
                    this.importObjectRef = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [pre migration step fail].
        /// </summary>
        /// <value><c>true</c> if [pre migration step fail]; otherwise, <c>false</c>.</value>
        [Ignore]
        public bool PreMigrationStepFail
        {
            get
            {
                return this.preMigrationStepFail;
            }

            set
            {
                this.preMigrationStepFail = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [process notes].
        /// </summary>
        /// <value><c>true</c> if [process notes]; otherwise, <c>false</c>.</value>
        [Name("MigrateNotes")]
        [Default(false)]
        public bool ProcessNotes
        {
            get
            {
                return this.processNotes;
            }

            set
            {
                this.processNotes = value;
            }
        }

        /// <summary>
        /// Determines whether [is group or public folder object].
        /// </summary>
        /// <returns><c>true</c> if [is group or public folder object] [the specified mail type]; otherwise, <c>false</c>.</returns>
        public bool IsGroupOrPublicFolder()
        {
            // Only Group and PublicFolder count here. TeamSite, UnifiedGroup and other shared
            // types return false.
            return this.ObjectType == UserType.Group || this.ObjectType == UserType.PublicFolder;
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteUser(XmlWriter writer)
        {
            // An entry without both an import name and an export name is dropped from the XML
            // entirely, and nothing is written for it.
            if (!string.IsNullOrEmpty(this.ImportName) && !string.IsNullOrEmpty(this.ExportName))
            {
                writer.WriteStartElement("User");

                // Attributes
                writer.WriteAttributeString("Id", this.NodeId.ToString());
                
                // Each optional attribute is written only when it differs from a freshly
                // constructed instance. The field initialisers therefore define what a missing
                // attribute means on read-back, and changing an initialiser changes how existing
                // files are read.
                if (this.ParentNodeId != UserConfiguration.Nothing.ParentNodeId)
                {
                    writer.WriteAttributeString("Upn", this.ParentNodeId != null ? this.ParentNodeId.ToString() : string.Empty);
                }

                if (this.ProcessUser != UserConfiguration.Nothing.ProcessUser)
                {
                    // bool.ToString writes "True" or "False", which bool.Parse in ParseUser
                    // accepts.
                    writer.WriteAttributeString("Migrate", this.ProcessUser.ToString());
                }

                if (this.IsPriority != UserConfiguration.Nothing.IsPriority)
                {
                    writer.WriteAttributeString("Priority", this.IsPriority.ToString());
                }

                // Export and Import Fields
                if (this.ObjectType != UserConfiguration.Nothing.ObjectType)
                {
                    writer.WriteAttributeString("ImportObjectType", this.ObjectType.ToString());
                }

                if (this.ExportObjectType != UserConfiguration.Nothing.ExportObjectType)
                {
                    writer.WriteAttributeString("ExportObjectType", this.ExportObjectType.ToString());
                }

                writer.WriteAttributeString("ImportName", this.ImportName);
                writer.WriteAttributeString("ExportName", this.ExportName);

                // Optional Fields
                if (this.GivenName != UserConfiguration.Nothing.GivenName)
                {
                    writer.WriteAttributeString("GivenName", this.GivenName);
                }

                if (this.FamilyName != UserConfiguration.Nothing.FamilyName)
                {
                    writer.WriteAttributeString("FamilyName", this.FamilyName);
                }

                if (this.Password != UserConfiguration.Nothing.Password)
                {
                    writer.WriteAttributeString("Password", this.Password);
                }

                if (this.ProcessMail != UserConfiguration.Nothing.ProcessMail)
                {
                    writer.WriteAttributeString("MigrateMail", this.ProcessMail.ToString());
                }

                if (this.ProcessCalendar != UserConfiguration.Nothing.ProcessCalendar)
                {
                    writer.WriteAttributeString("MigrateCalendar", this.ProcessCalendar.ToString());
                }

                if (this.ProcessContacts != UserConfiguration.Nothing.ProcessContacts)
                {
                    writer.WriteAttributeString("MigrateContacts", this.ProcessContacts.ToString());
                }

                if (this.ProcessTasks != UserConfiguration.Nothing.ProcessTasks)
                {
                    writer.WriteAttributeString("MigrateTasks", this.ProcessTasks.ToString());
                }

                if (this.ProcessNotes != UserConfiguration.Nothing.ProcessNotes)
                {
                    writer.WriteAttributeString("MigrateNotes", this.ProcessNotes.ToString());
                }

                if (this.ProcessDocuments != UserConfiguration.Nothing.ProcessDocuments)
                {
                    writer.WriteAttributeString("MigrateDrive", this.ProcessDocuments.ToString());
                }

                if (this.ProcessSites != UserConfiguration.Nothing.ProcessSites)
                {
                    writer.WriteAttributeString("MigrateSites", this.ProcessSites.ToString());
                }

                if (this.ProcessChannels != UserConfiguration.Nothing.ProcessChannels)
                {
                    writer.WriteAttributeString("MigrateChannels", this.ProcessChannels.ToString());
                }

                if (this.ArchivePath != UserConfiguration.Nothing.ArchivePath)
                {
                    writer.WriteAttributeString("ArchivePath", this.ArchivePath);
                }

                if (this.DocumentsPath != UserConfiguration.Nothing.DocumentsPath)
                {
                    writer.WriteAttributeString("DocumentsPath", this.DocumentsPath);
                }

                if (this.ObjectRef != UserConfiguration.Nothing.ObjectRef)
                {
                    writer.WriteAttributeString("ExportObjectRef", this.ObjectRef.ToString());
                }

                if (this.ImportObjectRef != UserConfiguration.Nothing.ImportObjectRef)
                {
                    writer.WriteAttributeString("ImportObjectRef", this.ImportObjectRef.ToString());
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append(this.ExportName + "@" + this.ExportObjectType);
            result.Append(',');
            result.Append(this.ImportName + "@" + this.ObjectType);
            return result.ToString();
        }

        /// <summary>
        /// Parses the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="Exception">Invalid XML file</exception>
        public void ParseUser(XmlReader reader)
        {
            // Attributes are applied in document order. Because the name setters read the current
            // object types, a type attribute must come before the names it affects. WriteUser
            // emits them in that order.
            while (reader.MoveToNextAttribute())
            {
                // Empty attributes are skipped, so the property keeps its constructor default
                // rather than being cleared.
                if (!string.IsNullOrEmpty(reader.Value))
                {
                    // Unknown attribute names fall through the switch and are ignored.
                    switch (reader.Name)
                    {
                        case "Id":
                            try
                            {
                                // Any GUID format that the Guid constructor accepts is normalised
                                // to the lowercase hyphenated form; anything else aborts the parse
                                // with the bad value in the message.
                                this.NodeId = new Guid(reader.Value).ToString();
                            }
                            catch (Exception)
                            {
                                throw new Exception(string.Format("GUID encoded in Id is not valid: {0}", reader.Value));
                            }

                            break;
                        case "Upn":
                            try
                            {
                                // The value is never empty at this point because of the check
                                // above, so only the GUID branch runs.
                                this.ParentNodeId = string.IsNullOrEmpty(reader.Value) ? string.Empty : new Guid(reader.Value).ToString();
                            }
                            catch
                            {
                                throw new Exception(string.Format("GUID refernece in Upn is not valid: {0}", reader.Value));
                            }

                            break;
                        case "Migrate":
                            // bool.Parse accepts only "true" or "false" (case-insensitive,
                            // surrounding whitespace allowed); any other text throws
                            // FormatException and stops the parse.
                            this.ProcessUser = bool.Parse(reader.Value);
                            break;
                        case "Priority":
                            this.IsPriority = bool.Parse(reader.Value);
                            break;
                        // A single Email attribute fills both names, each normalised by its own
                        // setter rules, so the two can still differ in case or characters.
                        case "Email":
                            this.ImportName = reader.Value;
                            this.ExportName = reader.Value;
                            break;
                        case "ImportName":
                            this.ImportName = reader.Value;
                            break;
                        case "ExportName":
                            this.ExportName = reader.Value;
                            break;
                        case "GivenName":
                            this.GivenName = reader.Value;
                            break;
                        case "FamilyName":
                            this.FamilyName = reader.Value;
                            break;
                        case "Password":
                            this.Password = reader.Value;
                            break;
                        case "MigrateMail":
                            this.ProcessMail = bool.Parse(reader.Value);
                            break;
                        case "MigrateContacts":
                            this.ProcessContacts = bool.Parse(reader.Value);
                            break;
                        case "MigrateCalendar":
                            this.ProcessCalendar = bool.Parse(reader.Value);
                            break;
                        case "MigrateTasks":
                            this.ProcessTasks = bool.Parse(reader.Value);
                            break;
                        case "MigrateNotes":
                            this.ProcessNotes = bool.Parse(reader.Value);
                            break;
                        case "MigrateDrive":
                            this.ProcessDocuments = bool.Parse(reader.Value);
                            break;
                        case "MigrateChannels":
                            this.ProcessChannels = bool.Parse(reader.Value);
                            break;
                        case "MigrateSites":
                            this.ProcessSites = bool.Parse(reader.Value);
                            break;
                        case "ArchivePath":
                            this.ArchivePath = reader.Value;
                            break;
                        case "DocumentsPath":
                            this.DocumentsPath = reader.Value;
                            break;
                        case "GroupwisePassword":
                            this.GroupwisePassword = reader.Value;
                            break;
                        case "ImportObjectType":
                            // Enum.Parse is case-sensitive here and throws on an unknown name. A
                            // numeric string is accepted even if no member has that value.
                            this.ObjectType = (UserType)Enum.Parse(typeof(UserType), reader.Value);
                            break;
                        case "ExportObjectType":
                            this.ExportObjectType =
                                (UserType)Enum.Parse(typeof(UserType), reader.Value);
                            break;
                        case "ExportObjectRef":
                            this.ObjectRef = reader.Value;
                            break;
                        case "ImportObjectRef":
                            // This assigns the field directly, so the value is stored without the
                            // setter's trimming.
                            this.importObjectRef = reader.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether this instance can migrate documents.
        /// </summary>
        /// <returns>If this instance can migrate documents.</returns>
        public bool CanMigrateDocuments()
        {
            // Documents are migrated only when the flag is set and the import type is one that has
            // document storage. Groups, public folders and resources return false even with the
            // flag on.
            return (this.ObjectType == UserType.User || this.ObjectType == UserType.TeamSite || this.ObjectType == UserType.TeamDrive
                    || this.ObjectType == UserType.MicrosoftTeam || this.ObjectType == UserType.UnifiedGroup) && this.ProcessDocuments;
        }

        /// <summary>
        /// Determines whether any string field holds a value that is not XML compatible.
        /// </summary>
        /// <param name="invalidFieldName">Name of the invalid field.</param>
        /// <returns>True if a string field is invalid</returns>
        public bool AreStringFieldValuesInvalid(out string invalidFieldName)
        {
            // The out value stays null when the method returns false.
            invalidFieldName = null;

            // Fields are checked in a fixed order, and only the first failing field is reported;
            // later bad fields are found only after this one is corrected.
            if (!StringUtil.IsXmlCompatibleString(this.ImportName))
            {
                invalidFieldName = "ImportName";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.ExportName))
            {
                invalidFieldName = "ExportName";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.GivenName))
            {
                invalidFieldName = "GivenName";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.FamilyName))
            {
                invalidFieldName = "FamilyName";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.Password))
            {
                invalidFieldName = "Password";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.DocumentsPath))
            {
                invalidFieldName = "DocumentsPath";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.ArchivePath))
            {
                invalidFieldName = "ArchivePath";
                return true;
            }

            // The reported name is the XML and CSV attribute name, ExportObjectRef, not the
            // property name ObjectRef.
            if (!StringUtil.IsXmlCompatibleString(this.ObjectRef))
            {
                invalidFieldName = "ExportObjectRef";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.ImportObjectRef))
            {
                invalidFieldName = "ImportObjectRef";
                return true;
            }

            return false;
        }
    }
}
