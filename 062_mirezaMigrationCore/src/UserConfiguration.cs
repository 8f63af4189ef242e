/*
 * Holds one migration entry that pairs an exported account or object with its imported
 * counterpart, along with per-content migrate switches, names, paths and references, and moves it
 * between CSV rows, XML User elements and code. Setters normalize values as they arrive: text is
 * trimmed, and the two names are lowercased and stripped of file-name-unsafe characters depending
 * on the import and export kinds and the platforms of the Configuration given at construction, so
 * kinds must be set before names. WriteUser emits only the attributes that differ from a
 * default-constructed instance, and ParseUser reads the same attribute names back. The remaining
 * methods answer questions about the entry: its kind, whether documents or mailbox-like items are
 * selected, sort order, and whether its text fields can be written to XML.
 */
using mireza.Common;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

using CsvHelper.Configuration.Attributes;

namespace mireza.Migration.Core
{
    public class UserConfiguration : IComparable
    {
        #region Private Fields
        /// <summary>
        /// Baseline built with the parameterless constructor, so it has no Configuration; WriteUser
        /// compares each property against it and writes an attribute only when the value differs
        /// from this default.
        /// </summary>
        private static readonly UserConfiguration defaultIntance = new UserConfiguration();
        private string parentNodeId;
        private readonly Configuration configurationRecord;
        private string importName = string.Empty;
        private string exportName = string.Empty;
        private string password = string.Empty;
        private string groupwisePassword = string.Empty;
        private string givenName = string.Empty;
        private string familyName = string.Empty;
        private string archivePath = string.Empty;
        private string documentsPath = string.Empty;
        private string documentsDestinationPath = string.Empty;
        private bool isPriority;
        private List<string> publicFolderPaths = new List<string>();
        private bool processUser = true;
        private bool processMail = true;
        private bool processContacts = true;
        private bool processCalendar = true;
        /// <summary>
        /// Each instance starts with a fresh Guid string, so two entries built without an explicit
        /// id never share one.
        /// </summary>
        private string nodeId = Guid.NewGuid().ToString();
        private UserType exportObjectType;
        private UserType objectType;
        private bool processDocuments;
        private bool processSites;
        private bool processTasks = false;
        private bool processChannels = false;
        private bool processGoogleChat = false;

        /// <summary>
        /// Builds one character class from every invalid file-name and path character, escaped.
        /// ImportName uses it to delete those characters from names that are not kept verbatim.
        /// </summary>
        private static readonly Regex fileNameFilterRegex = new Regex(string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars()))));
        private string originalEmail = string.Empty;
        private bool isSuspended;
        private string objectRef = string.Empty;
        private string importObjectRef = string.Empty;
        private bool preMigrationStepFail;
        private bool processNotes;
        #endregion Private Fields

        #region Constructors
        /// <summary>
        /// The configuration is kept for the instance's lifetime and is read by the name setters
        /// and by the group constructor, so it decides how names are normalized.
        /// </summary>
        public UserConfiguration(Configuration configuration)
        {
            this.configurationRecord = configuration;
        }

        /// <summary>
        /// Leaves the configuration null, so platform-dependent name rules are skipped and only the
        /// kind-based ones apply.
        /// </summary>
        public UserConfiguration()
        {
        }

        public UserConfiguration(Configuration configuration, InternalSystemGroup groupItem) : this(configuration)
        {
            // The type name, not the parameter name, is passed as the exception's parameter name.
            if (groupItem == null)
            {
                throw new ArgumentNullException(typeof(InternalSystemGroup).Name);
            }

            // Both kinds default to Group. A Google-to-Office365 migration imports as
            // UnifiedGroup, any other Office365 import takes the group's own import kind, and an
            // Office365 export takes the group's own export kind.
            UserType exportObjectType = UserType.Group;
            UserType objectType = UserType.Group;
            if (configurationRecord.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration &&
                configurationRecord.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                objectType = UserType.UnifiedGroup;
            }
            else if (configurationRecord.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                objectType = groupItem.ImportUserType;
            }

            if (configurationRecord.MigrationPlatform == MigrationPlatformExport.Office365)
            {
                exportObjectType = groupItem.ExportUserType;
            }
            // Kinds are stored before the names, because the name setters normalize against them.
            this.ExportObjectType = exportObjectType;
            this.ObjectType = objectType;
            // The group's Id becomes the export name and its ImportId the import name; both pass
            // through the setters, so with kind Group the import name keeps its case but loses
            // unsafe characters and has spaces turned into dashes.
            this.ExportName = groupItem.Id;
            this.ImportName = groupItem.ImportId;
            // GivenName and FamilyName are reused for the group's name and description, so the
            // Name property yields "name description".
            this.GivenName = groupItem.Name;
            this.FamilyName = groupItem.Description;
        }

        #endregion Constructors
        #region Public Properties

        /// <summary>
        /// The Name and Default attributes on these properties map CSV columns and supply values
        /// for empty cells; properties marked Ignore are left out of the CSV mapping.
        /// </summary>
        [Ignore]
        public List<string> PublicFolderPaths
        {
            get { return publicFolderPaths; }
            set { publicFolderPaths = value; }
        }

        [Name("Migrate")]
        [Default(true)]
        public bool ProcessUser
        {
            get { return processUser; }
            set { processUser = value; }
        }

        [Name("Priority")]
        [Default(false)]
        public bool IsPriority
        {
            get { return isPriority; }
            set { isPriority = value; }
        }

        [Name("Id")]
        [Default("")]
        public string NodeId
        {
            get { return nodeId; }
            set { nodeId = value; }
        }

        [Default(null)]
        public string ParentNodeId
        {
            get { return parentNodeId; }
            set
            {
                // An empty or null value is stored as null, which equals the default instance's
                // value, so WriteUser then omits the parent attribute.
                parentNodeId = !string.IsNullOrEmpty(value) ? value.Trim() : null;
            }
        }

        [Default(UserType.User)]
        [EnumIgnoreCase()]
        public UserType ExportObjectType
        {
            get { return this.exportObjectType; }
            set { this.exportObjectType = value; }
        }

        [Name("ImportObjectType")]
        [Default(UserType.User)]
        [EnumIgnoreCase()]
        public UserType ObjectType
        {
            get { return this.objectType; }
            set { this.objectType = value; }
        }

        [Default("")]
        public string ExportName
        {
            // Trimmed again on read even though the setter already trims.
            get { return exportName?.Trim(); }
            set
            {
                if (value != null)
                {
                    exportName = this.IsGoogleVaultOrOtherWhereSpacesMatter() ?
                        value.Trim() :
                        value.ToLower(CultureInfo.InvariantCulture).Trim();
                }
                else
                {
                    exportName = string.Empty;
                }
            }
        }

        /// <summary>
        /// True when the export name must keep its case. Because &amp;&amp; binds tighter than ||,
        /// the first clause requires a configuration whose export platform is Scalix; the second
        /// holds for any entry that is not a plain user, that is, import kind other than User or
        /// export kind PublicFolder, TeamSite or TeamDrive; the third covers a TeamDrive backed up
        /// to Google Cloud Storage.
        /// </summary>
        private bool IsGoogleVaultOrOtherWhereSpacesMatter()
        {
            return configurationRecord != null && configurationRecord.MigrationPlatform == MigrationPlatformExport.Scalix
                
                || !((this.ObjectType == UserType.User)
                        && (this.ExportObjectType != UserType.PublicFolder)
                        && (this.ExportObjectType != UserType.TeamSite)
                        && (this.ExportObjectType != UserType.TeamDrive))
                || (configurationRecord != null && 
                configurationRecord.MigrationPlatform == MigrationPlatformExport.BackupGoogleCloudStorage &&
                this.ObjectType == UserType.TeamDrive)
                
                ;
        }

        [Default("")]
        public string ImportName
        {
            get { return this.importName?.Trim(); }
            set
            {
                // Null becomes an empty string, which makes WriteUser skip the whole entry.
                if (value == null)
                {
                    this.importName = string.Empty;
                    return;
                }

                // Only import kind User is lowercased here; every other kind keeps its case at
                // this step.
                this.importName = (value != null && this.ObjectType == UserType.User) ? value.ToLower(CultureInfo.InvariantCulture).Trim() : value.Trim();
                // Kinds outside this list, such as User and Group, lose every invalid file or path
                // character and have spaces replaced by dashes: "John Smith" becomes "john-smith"
                // for a User, and "Sales Team" becomes "Sales-Team" for a Group.
                if (!this.ObjectType.Equals(UserType.PublicFolder)
                    && !this.ObjectType.Equals(UserType.TeamSite)
                    && !this.ObjectType.Equals(UserType.UnifiedGroup)
                    && !this.ObjectType.Equals(UserType.Resource)
                    && !this.ObjectType.Equals(UserType.TeamDrive)
                    && !this.ObjectType.Equals(UserType.MicrosoftTeam))
                {
                    this.importName = fileNameFilterRegex.Replace(this.importName, string.Empty).Replace(' ', '-');
                    return;
                }

                // The listed kinds are only trimmed unless importing to Google Apps, where every
                // kind but Resource and TeamDrive is also filtered, dashed and lowercased, e.g. a
                // UnifiedGroup named "Sales Team" becomes "sales-team".
                if (configurationRecord is object)
                {
                    if (configurationRecord.MigrationPlatformImport.Equals(MigrationPlatformImport.GoogleApps))
                    {
                        if (!this.ObjectType.Equals(UserType.Resource) && !this.ObjectType.Equals(UserType.TeamDrive))
                        {
                            this.importName = fileNameFilterRegex.Replace(this.importName, string.Empty).Replace(' ', '-').ToLowerInvariant();
                        }
                    }
                }
            }
        }

        [Ignore]
        public string GroupwisePassword
        {
            get { return groupwisePassword?.Trim(); }
            set { groupwisePassword = value != null ? value.Trim() : string.Empty; }
        }

        [Default("")]
        public string GivenName
        {
            get { return this.givenName?.Trim() ; }
            set { this.givenName = value != null ? value.Trim() : string.Empty; }
        }

        [Ignore]
        public string Name
        {
            // Joins the untrimmed fields with one space, so an empty family name leaves a trailing
            // space, e.g. "Ann" gives "Ann ".
            get { return this.givenName + " " + this.familyName; }
        }

        [Default("")]
        public string FamilyName
        {
            get { return this.familyName?.Trim(); }
            set { this.familyName = value != null ? value.Trim() : string.Empty; }
        }

        [Default("")]
        public string Password
        {
            get { return this.password?.Trim(); }
            // Stored as given and trimmed only when read.
            set { this.password = value; }
        }

        [Default("")]
        public string ArchivePath
        {
            get { return this.archivePath; }
            set { this.archivePath = value != null ? value.Trim() : string.Empty; }
        }

        [Default("")]
        public string DocumentsPath
        {
            get { return this.documentsPath; }
            set { this.documentsPath = value != null ? value.Trim() : string.Empty; }
        }

        [Default("")]
        public string DocumentsDestinationPath
        {
            get { return this.documentsDestinationPath; }
            set { this.documentsDestinationPath = value != null ? value.Trim() : string.Empty; }
        }

        [Name("MigrateMail")]
        [Default(true)]
        public bool ProcessMail
        {
            get { return this.processMail; }
            set { this.processMail = value; }
        }

        [Name("MigrateContacts")]
        [Default(true)]
        public bool ProcessContacts
        {
            get { return this.processContacts; }
            set { this.processContacts = value; }
        }

        [Name("MigrateCalendar")]
        [Default(true)]
        public bool ProcessCalendar
        {
            get { return this.processCalendar; }
            set { this.processCalendar = value; }
        }
        [Name("MigrateDrive")]
        [Default(false)]
        public bool ProcessDocuments
        {
            get { return this.processDocuments; }
            set { this.processDocuments = value; }
        }
        [Name("MigrateSites")]
        [Default(false)]
        public bool ProcessSites
        {
            get { return this.processSites; }
            set { this.processSites = value; }
        }
        [Name("MigrateTasks")]
        [Default(false)]
        public bool ProcessTasks
        {
            get { return this.processTasks; }
            set { this.processTasks = value; }
        }

        [Name("MigrateChannels")]
        [Default(false)]
        public bool ProcessChannels
        {
            get { return this.processChannels; }
            set { this.processChannels = value; }
        }

        [Name("MigrateGoogleChat")]
        [Default(false)]
        public bool ProcessGoogleChat
        {
            get { return this.processGoogleChat; }
            set { this.processGoogleChat = value; }
        }
 
        [Ignore]
        public string BaseArchivePath { get; set; } = string.Empty;

        /// <summary>
        /// Folder id that a document restored from cloud storage without parents is put in: the
        /// root of the user's own files unless a caller sets another.
        /// </summary>
        public string MyFilesFolderId { get; set; } = InternalDocument.ROOT_FOLDER;

        [Ignore]
        public string OriginalEmail
        {
            get { return this.originalEmail; }
            set { this.originalEmail = value; }
        }

        [Ignore]
        public bool IsSuspended
        {
            get { return isSuspended; }
            set { isSuspended = value; }
        }

        [Name("ExportObjectRef")]
        [Default("")]
        public string ObjectRef
        {
            get { return this.objectRef; }
            set { this.objectRef = value != null ? value.Trim() : string.Empty; }
        }

        [Default("")]
        public string ImportObjectRef
        {
            get { return this.importObjectRef; }
            set { this.importObjectRef = value != null ? value.Trim() : string.Empty; }
        }

        [Ignore]
        public bool PreMigrationStepFail
        {
            get { return preMigrationStepFail; }
            set { this.preMigrationStepFail = value; }
        }

        [Name("MigrateNotes")]
        [Default(false)]
        public bool ProcessNotes
        {
            get { return this.processNotes; }
            set { this.processNotes = value; }
        }

        /// <summary>
        /// Whether the link parser rewrites the links in this user's migrated documents.
        /// </summary>
        [Name("ProcessLinksParser")]
        [Default(false)]
        public bool ProcessLinksParser { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Checks only the import kind.
        /// </summary>
        public bool IsGroupOrPublicFolder()
        {
            return this.ObjectType == UserType.Group || this.ObjectType == UserType.PublicFolder;
        }

        /// <summary>
        /// Checks the import kind for the two Microsoft group kinds.
        /// </summary>
        public bool IsMicrosoftTeamGroupImport()
        {
            return this.ObjectType == UserType.MicrosoftTeam || this.ObjectType == UserType.UnifiedGroup;
        }
        /// <summary>
        /// Same test as above, applied to the export kind.
        /// </summary>
        public bool IsMicrosoftTeamGroupExport()
        {
            return this.ExportObjectType == UserType.MicrosoftTeam || this.ExportObjectType == UserType.UnifiedGroup;
        }

        public void WriteUser(XmlWriter writer)
        {
            // An entry missing either name is not written at all, so it is lost on a save and load
            // cycle.
            if (!(string.IsNullOrEmpty(this.ImportName) || string.IsNullOrEmpty(this.ExportName)))
            {
                writer.WriteStartElement("User");

                // The id is written unconditionally, since each instance's generated default id
                // differs from the baseline's.
                writer.WriteAttributeString("id", NodeId.ToString());

                UserConfiguration fs = defaultIntance;

                if (this.ParentNodeId != fs.ParentNodeId)
                {
                    writer.WriteAttributeString("parent", this.ParentNodeId != null ? this.ParentNodeId.ToString() : string.Empty);
                }

                if (this.ProcessUser != fs.ProcessUser)
                {
                    writer.WriteAttributeString("process", this.ProcessUser.ToString());
                }

                if (this.IsPriority != fs.IsPriority)
                {
                    writer.WriteAttributeString("priority", this.IsPriority.ToString());
                }


                // The kinds are written before the names, so ParseUser, reading attributes in
                // document order, sets the kinds before the name setters normalize against them.
                if (this.ObjectType != fs.ObjectType)
                {
                    writer.WriteAttributeString("objecttype", this.ObjectType.ToString());
                }

                if (this.ExportObjectType != fs.ExportObjectType)
                {
                    writer.WriteAttributeString("exportobjecttype", this.ExportObjectType.ToString());
                }
                // Always written
                writer.WriteAttributeString("importEmail", this.ImportName);
                writer.WriteAttributeString("exportEmail", this.ExportName);

                // Every attribute from here on is written only when it differs from the baseline;
                // true switches such as mail, calendar and contacts therefore appear only when
                // they are false.
                if (this.GivenName != fs.GivenName)
                {
                    writer.WriteAttributeString("givenname", this.GivenName);
                }

                if (this.FamilyName != fs.FamilyName)
                {
                    writer.WriteAttributeString("familyname", this.FamilyName);
                }

                if (this.Password != fs.Password)
                {
                    writer.WriteAttributeString("password", this.Password);
                }

                if (this.ProcessMail != fs.ProcessMail)
                {
                    writer.WriteAttributeString("processmail", this.ProcessMail.ToString());
                }

                if (this.ProcessCalendar != fs.ProcessCalendar)
                {
                    writer.WriteAttributeString("processcalendar", this.ProcessCalendar.ToString());
                }

                if (this.ProcessContacts != fs.ProcessContacts)
                {
                    writer.WriteAttributeString("processcontacts", this.ProcessContacts.ToString());
                }

                if (this.ProcessTasks != fs.ProcessTasks)
                {
                    writer.WriteAttributeString("processtasks", this.ProcessTasks.ToString());
                }

                if (this.ProcessNotes != fs.ProcessNotes)
                {
                    writer.WriteAttributeString("processnotes", this.ProcessNotes.ToString());
                }
                if (this.ProcessDocuments != fs.ProcessDocuments)
                {
                    writer.WriteAttributeString("processdocuments", this.ProcessDocuments.ToString());
                }
                if (this.ProcessSites != fs.ProcessSites)
                {
                    writer.WriteAttributeString("processsites", this.ProcessSites.ToString());
                }


                if (this.ProcessChannels != fs.ProcessChannels)
                {
                    // The attribute name is the one ParseUser expects for the channels switch, so
                    // both sides must change together.
                    writer.WriteAttributeString("processchan200", this.ProcessChannels.ToString());
                }

                if (ProcessGoogleChat != fs.ProcessGoogleChat)
                {
                    writer.WriteAttributeString("processgc", this.ProcessGoogleChat.ToString());
                }

                // Paths and references default to empty strings, so any non-empty value is
                // written.
                if (this.ArchivePath != fs.ArchivePath)
                {
                    writer.WriteAttributeString("archivepath", this.ArchivePath);
                }

                if (this.DocumentsPath != fs.DocumentsPath)
                {
                    writer.WriteAttributeString("documentspath", this.DocumentsPath);
                }

                if (this.DocumentsDestinationPath != fs.DocumentsDestinationPath)
                {
                    writer.WriteAttributeString("documentsdestinationpath", this.DocumentsDestinationPath);
                }
                if (this.ObjectRef != fs.ObjectRef)
                {
                    writer.WriteAttributeString("object-ref", this.ObjectRef.ToString());
                }
                if (this.ImportObjectRef != fs.ImportObjectRef)
                {
                    writer.WriteAttributeString("import-object-ref", this.ImportObjectRef.ToString());
                }
                writer.WriteEndElement();
            }
        }

        public override string ToString()
        {
            StringBuilder resultStr = new StringBuilder();

            resultStr.Append(ExportName + "/" + ExportObjectType.ToString());
            resultStr.Append(',');
            resultStr.Append(ImportName + "/" + ObjectType.ToString());

            return resultStr.ToString();
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Orders first by the numeric value of the import kind, then by import name with the
        /// culture-sensitive string comparison; anything that is not a UserConfiguration, null
        /// included, throws ArgumentException.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is UserConfiguration objToComapreWith)
            {
                var result = this.ObjectType.CompareTo(objToComapreWith.ObjectType);
                if (result == 0)
                {
                    result = this.importName.CompareTo(objToComapreWith.ImportName);
                }
                return result;
            }

            throw new ArgumentException("obj");
        }
        public void ParseUser(XmlReader reader)
        {
            // Walks the attributes of the reader's current element; unknown names are ignored, and
            // empty values are skipped so the property keeps its current value.
            while (reader.MoveToNextAttribute())                                            // Read the attributes.
            {
                if (!string.IsNullOrEmpty(reader.Value))
                {
                    switch (reader.Name)
                    {
                        case "id":
                            try
                            {
                                // Any text that parses as a Guid is stored in the standard dashed
                                // form; anything else is reported as InvalidDataValueException.
                                this.NodeId = new Guid(reader.Value).ToString();
                            }
                            catch (Exception)
                            { throw new InvalidDataValueException(string.Format("Unable to convert {0} to Guid", reader.Value)); }
                            break;


                        case "parent":
                            try
                            {
                                this.ParentNodeId = string.IsNullOrEmpty(reader.Value) ? string.Empty : new Guid(reader.Value).ToString();
                            }
                            catch
                            { throw new InvalidDataValueException(string.Format("Unable to convert {0} to List", reader.Value)); }
                            break;


                        // bool.Parse accepts only "True" or "False", in any letter case, and
                        // throws FormatException otherwise, which ParseUser lets propagate.
                        case "process": this.ProcessUser = bool.Parse(reader.Value); break;

                        case "priority":
                            this.IsPriority = bool.Parse(reader.Value);
                            break;

                        // The single "email" attribute sets both names to the same text, each
                        // normalized by its own setter's rules.
                        case "email":
                            this.ImportName = reader.Value;
                            this.ExportName = reader.Value;
                            break;
                        // Normalization uses the kinds already read, so the names come out right
                        // only if objecttype and exportobjecttype appear earlier in the element,
                        // as WriteUser arranges.
                        case "importEmail":
                            this.ImportName = reader.Value;
                            break;
                        case "exportEmail":
                            this.ExportName = reader.Value;
                            break;
                        case "givenname": this.GivenName = reader.Value; break;

                        case "familyname": this.FamilyName = reader.Value; break;

                        case "password": this.Password = reader.Value; break;

                        case "processmail": this.ProcessMail = bool.Parse(reader.Value); break;

                        case "processcontacts": this.ProcessContacts = bool.Parse(reader.Value); break;

                        case "processcalendar": this.ProcessCalendar = bool.Parse(reader.Value); break;

                        case "processtasks": this.ProcessTasks = bool.Parse(reader.Value); break;

                        case "processnotes": this.ProcessNotes = bool.Parse(reader.Value); break;

                        case "processdocuments": this.ProcessDocuments = bool.Parse(reader.Value); break;

                        case "processsites": this.ProcessSites = bool.Parse(reader.Value); break;

                        case "processchan200": this.ProcessChannels = bool.Parse(reader.Value); break;

                        case "processgc": this.ProcessGoogleChat = bool.Parse(reader.Value); break;

                        case "archivepath": this.ArchivePath = reader.Value; break;

                        case "documentspath":
                            this.DocumentsPath = reader.Value;
                            break;

                        case "documentsdestinationpath":
                            this.DocumentsDestinationPath = reader.Value;
                            break;

                        case "groupwisepassword":
                            this.GroupwisePassword = reader.Value;
                            break;

                        case "objecttype":
                            // Enum.Parse here is case-sensitive and throws ArgumentException for a
                            // name that is not a UserType member.
                            this.ObjectType = (UserType)Enum.Parse(typeof(UserType), reader.Value);
                            break;

                        case "exportobjecttype":
                            this.ExportObjectType = (UserType)Enum.Parse(typeof(UserType), reader.Value);
                            break;

                        case "object-ref": this.ObjectRef = reader.Value; break;

                        // Assigns the field directly, so the value is stored without going through
                        // the ImportObjectRef setter.
                        case "import-object-ref": this.importObjectRef = reader.Value; break;
                    }
                }
            }
        }

    
        #endregion

        /// <summary>
        /// True only when documents are switched on and the import kind is one of the six kinds
        /// that hold documents; groups, public folders and resources never qualify.
        /// </summary>
        public bool CanMigrateDocuments()
        {
            return (this.ObjectType == UserType.User
                    || this.ObjectType == UserType.TeamSite
                    || this.ObjectType == UserType.TeamDrive
                    || this.ObjectType == UserType.MicrosoftTeam
                    || this.ObjectType == UserType.UnifiedGroup
                    || this.ObjectType == UserType.GoogleSpace ) && this.ProcessDocuments;
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first one that cannot be written to
        /// XML, returning true with the attribute name WriteUser would use for it; when all pass it
        /// returns false and the name stays null.
        /// </summary>
        public bool AreStringFieldValuesInvalid(out string invalidFieldName)
        {
            invalidFieldName = null;
            if (!StringUtil.IsXmlCompatibleString(this.ImportName))
            {
                invalidFieldName = "importEmail";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.ExportName))
            {
                invalidFieldName = "exportEmail";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.GivenName))
            {
                invalidFieldName = "givenname";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.FamilyName))
            {
                invalidFieldName = "familyname";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.Password))
            {
                invalidFieldName = "password";
                return true;
            }
            if (!StringUtil.IsXmlCompatibleString(this.DocumentsPath))
            {
                invalidFieldName = "documentspath";
                return true;
            }
            if (!StringUtil.IsXmlCompatibleString(this.DocumentsDestinationPath))
            {
                invalidFieldName = "documentsdestinationpath";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.ArchivePath))
            {
                invalidFieldName = "archivepath";
                return true;
            }
            if (!StringUtil.IsXmlCompatibleString(this.ObjectRef))
            {
                invalidFieldName = "object-ref";
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(this.ImportObjectRef))
            {
                invalidFieldName = "import-object-ref";
                return true;
            }



            return false;
        }
        /// <summary>
        /// True when any mailbox-like content is selected: mail, calendar, contacts, notes or
        /// tasks; channels count only when their messages are exported as Email or EmailDocument;
        /// and a Google chat-only export counts as well. The configuration is dereferenced only
        /// when none of the first five switches is on, because || stops at the first true term.
        /// </summary>
        public bool IsExchangeItemChecked(Configuration configuration) 
        {

            return (this.ProcessCalendar ||
            this.ProcessContacts ||
            this.ProcessMail ||
            this.ProcessNotes ||
            this.ProcessTasks || 
            (ProcessChannels && (configuration.ExportChannelMessageType == ExportChatMessage.EmailDocument ||
            configuration.ExportChannelMessageType == ExportChatMessage.Email)) ||
            IsGoogleChatExportOnly(configuration)
            );

        }

        /// <summary>
        /// True for a User or Group exported from Google Apps or Google Vault with mail switched
        /// off while the configuration asks for chats, e.g. a Google Vault user with ProcessMail
        /// false and GoogleExportMigrateChats true.
        /// </summary>
        public bool IsGoogleChatExportOnly(Configuration configuration)
        {
            return (this.ExportObjectType == UserType.User || this.ExportObjectType == UserType.Group) &&
                 (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration ||
                 configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault) && 
                 !this.ProcessMail && configuration.GoogleExportMigrateChats;
        }
    }
}
