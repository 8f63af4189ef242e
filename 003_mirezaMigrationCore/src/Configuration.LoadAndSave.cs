/*
 * Saves and loads a configuration profile as an XML document, and sets up logging and storage from
 * it. Each setting is stored as an attribute named after its property. Properties are found by
 * reflection through the provider marker attribute assigned to each XML element, and values are
 * encoded by property type. WriteXml writes a Settings root holding a Providers element with one
 * child per provider, then an Agents element for user configurations. Loading runs the same path
 * in reverse. After reading, the storage context, SSL validation, web proxy and, optionally, the
 * logger are initialised in that order, because the later steps read values the earlier ones set.
 * RenameLogFiles and ResolveUserConfigurations are separate helpers for rotating log files and
 * choosing which user configurations to process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using NLog.Targets;
using mireza.Common;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// Rotates numbered log files in folderPath. Each ApplicationName.i.log is moved to
        /// ApplicationName.(i+1).log, and then ApplicationName.log becomes ApplicationName.0.log,
        /// so slot 0 is free for a new log.
        /// </summary>
        public void RenameLogFiles(string folderPath)
        {
            // Logging is switched off while files are deleted and moved, so NLog does not write
            // into the files being renamed.
            using (LogManager.DisableLogging())
            {
                // Every file operation below goes through this retry executer instead of calling
                // File directly.
                IRetryExecuter retryExecuter = new RetryExecuterBase(
                    new RetryExecuterManualConfiguration(DefaultGoogleVaultExportConcurrentDownloadLimit, 100, 10000));
                // Snapshot of matching files taken before any rename; later iterations still see
                // the names from before the moves.
                var logFiles = new DirectoryInfo(folderPath).GetFiles($"{ApplicationName}*");

                // Counts down so each target slot is cleared before a lower file moves into it.
                // For example, .4.log goes to .5.log before .3.log goes to .4.log.
                for (int i = 9; i > -1; i--)
                {
                    if (i == 9)
                    {
                        foreach (var fileInfo in logFiles)
                        {
                            if (fileInfo.Name.StartsWith($"{ApplicationName}.{(8)}.log"))
                            {
                                retryExecuter.Execute(() => File.Delete(fileInfo.FullName), "");

                                break; //do only once
                            }
                        }
                    }
                    else
                    {
                        foreach (var fileInfo in logFiles)
                        {
                            {
                                var name = fileInfo.FullName;
                                // The File.Exists check skips snapshot entries that are no longer
                                // on disk by the time this index is reached.
                                if (fileInfo.Name.StartsWith($"{ApplicationName}" + "." + i + ".log") &&
                                    File.Exists(name))
                                {
                                    var newName = Path.Combine(folderPath,
                                        $"{ApplicationName}.{((i + 1))}.log");

                                    retryExecuter.Execute(() =>
                                        {
                                            File.Move(name, newName);
                                        }, "");
                                }
                            }
                        }
                    }
                }

                // Last step: the live log file becomes the .0.log file, after the numbered files
                // have been shifted out of the way.
                var file0 = Path.Combine(folderPath, $"{ApplicationName}.log");
                var file1 = Path.Combine(folderPath, $"{ApplicationName}.0.log");
                if (File.Exists(file0))
                {
                    retryExecuter.Execute(() =>
                        {
                            File.Move(file0, file1);
                        }, "");
                }
            }
        }

        /// <summary>
        /// Sets the NLog context, applies the profile trace level to every logging rule, and
        /// redirects the "master" file target. It uses StorageContext, so InitStorageContext must
        /// have run first, as LoadXml ensures.
        /// </summary>
        public void InitializeLogger()
        {
            NLogContext.Set(CustomerId, ApplicationName);
            foreach (var rule in LogManager.Configuration.LoggingRules)
            {
                ApplyLoggingLevel(rule);
            }

            // In single-server mode the master log is written into this application's own storage
            // folder. In multi-server mode the target file name from the NLog configuration is
            // left as is.
            if (!MultiServerMigration)
            {
                var f = StorageContext.GetApplicationFolder(ApplicationName);
                LogManager.Configuration.FindTargetByName<FileTarget>("master").FileName =
                    $"{f}/{ApplicationName}.log";
            }

            // Loggers that already exist keep their old rules until this call pushes the changes
            // to them.
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Enables every level at or above the level mapped from TraceLevel and disables every
        /// level below it. For example, a mapping to Info (ordinal 2) disables Trace and Debug and
        /// enables Info through Fatal. If TraceLevel has no entry, the level stays Off (ordinal 6),
        /// which is above Fatal, so all levels are disabled.
        /// </summary>
        public void ApplyLoggingLevel(LoggingRule rule)
        {
            var logLevel = LogLevel.Off;
            if (bjh.ContainsKey(TraceLevel))
            {
                logLevel = bjh[TraceLevel];
            }
            // Walks NLog's ordinals from Trace (0) to Fatal (5) so that every level is set
            // explicitly and nothing is left from an earlier configuration.
            for (var i = LogLevel.Trace.Ordinal; i <= LogLevel.Fatal.Ordinal; i++)
            {
                var lvl = LogLevel.FromOrdinal(i);
                if (i < logLevel.Ordinal)
                {
                    rule.DisableLoggingForLevel(lvl);
                }
                else
                {
                    rule.EnableLoggingForLevel(lvl);
                }
            }
        }

        /// <summary>
        /// Saves the configuration to the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void Save(string fileName)
        {
            // Path of a temp-file backup of the existing profile; it stays null when there is no
            // existing file or the copy fails.
            string oldFile = null;

            // A failed backup is ignored, so the save still goes ahead, just without a restore
            // point.
            try
            {
                if (File.Exists(fileName))
                {
                    oldFile = Path.GetTempFileName();
                    File.Copy(fileName, oldFile, true);
                }
            }
            catch (Exception)
            {
                //continue
            }

            try
            {
                // File.Create truncates the existing file, which is why the backup has to be taken
                // before this line.
                using (var fs = File.Create(fileName))
                {
                    Save(fs);
                }
            }
            catch
            {
                // If writing fails, the backup is copied back over the partly written file before
                // the original exception is rethrown. A failure during the restore is swallowed so
                // it does not hide the original exception.
                try
                {
                    if (oldFile != null && File.Exists(oldFile))
                    {
                        File.Copy(oldFile, fileName, true);
                    }
                }
                catch (Exception)
                {
                    //continue
                }

                throw;
            }
        }

        /// <summary>
        /// Saves the configuration to the specified stream.
        /// </summary>
        /// <param name="stream">The stream to save.</param>
        public void Save(Stream stream)
        {
            // Any failure is rethrown as a plain Exception whose text carries only the inner
            // message.
            try
            {
                SaveXml(stream);
                Loaded = true;

                InitStorageContext();

                WebRequestHelper.SetDefaultWebProxy(this);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Configuration: Error saving the profile to disk: - {0}.",
                   e.Message));
            }
        }

        /// <summary>
        /// Writes the whole profile to the stream, then marks the configuration as loaded and
        /// refreshes the storage context and web proxy from the values just saved.
        /// </summary>
        public void SaveXml(Stream stream)
        {
            // CloseOutput is false, so disposing the writer leaves the caller's stream open.
            // Indented output with one attribute per line keeps the many attribute-based settings
            // readable.
            var xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true,
                NewLineOnAttributes = true,
                CloseOutput = false,
                Encoding = Encoding.UTF8
            };
            try
            {
                using (var writer = XmlWriter.Create(stream, xmlWriterSettings))
                {
                    WriteXml(writer);
                    writer.Flush();
                }

                Loaded = true;

                InitStorageContext();

                WebRequestHelper.SetDefaultWebProxy(this);

            }
            catch (Exception e)
            {
                // The original exception is logged in full before being wrapped, because the
                // wrapper keeps only its message.
                bje.Error(e);
                throw new Exception(string.Format("Configuration: Error saving the profile to disk: - {0}.",
                   e.Message));
            }
        }

        /// <summary>
        /// Reads the profile at fileName. The file stream stays open only while LoadXml runs.
        /// </summary>
        public virtual void Load(string fileName, bool initialiseLogger = true, bool slaveSide = true)
        {
            using (var fs = File.OpenRead(fileName))
            {
                LoadXml(fs, initialiseLogger, slaveSide);
            }
        }

        /// <summary>
        /// Loads the configuration from xml stream
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void LoadXml(Stream stream, bool initialiseLogger = true, bool slaveSide = true)
        {
            // Prohibiting DTDs makes the reader throw on any document type declaration instead of
            // processing it.
            var xmlReaderSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit
            };
            try
            {
                using (var reader = XmlReader.Create(stream, xmlReaderSettings))
                {
                    ReadXml(reader);
                }

                // The storage context, SSL, proxy and logger steps rely on values set by ReadXml,
                // so they must follow it. InitializeLogger also needs the storage context set just
                // before.
                InitStorageContext();

                WebRequestHelper.SetSSLValidation(this);

                WebRequestHelper.SetDefaultWebProxy(this);

                if (initialiseLogger)
                {
                    InitializeLogger();
                }

                SlaveSide = slaveSide;
            }
            catch (Exception e)
            {
                // Any read or parse failure, such as a bad int, bool or Guid attribute, is
                // rethrown here with the original exception as inner exception.
                throw new Exception("Error parsing profile settings: " + e.Message, e);
            }

            // This check sits outside the try, so the PlatformNotSupportedException reaches
            // callers unwrapped. In that case the next line, which sets Loaded, is not reached.
            if (MigrationPlatform == MigrationPlatformExport.Exchange2000 ||
                MigrationPlatform == MigrationPlatformExport.Exchange2003)
            {
                throw new PlatformNotSupportedException(
                    "Exchange 2000 and 2003 Migration Platform are not supported. Only Exchange 2007+ are supported.");
            }

            Loaded = true;
        }

        /// <summary>
        /// Sets members named by the dictionary keys through reflection, passing each value as the
        /// single argument. A key that does not resolve makes InvokeMember throw. The proxy is
        /// reapplied in every case, including null or empty input.
        /// </summary>
        public void SetExtraOptions(Dictionary<string, object> extraOptions)
        {
            if (extraOptions != null && extraOptions.Count > 0)
            {
                foreach (var key in extraOptions.Keys)
                {
                    typeof(Configuration).InvokeMember(
                        key,
                        BindingFlags.Static |
                        BindingFlags.Public |
                        BindingFlags.SetProperty,
                        null,
                        this,
                        new[] {extraOptions[key]});
                }
            }

            WebRequestHelper.SetDefaultWebProxy(this);
        }

        /// <summary>
        /// Looks up a static non-public member named "Decrypt" on Configuration through reflection
        /// and returns its result cast to string.
        /// </summary>
        private string Decrypt(string value)
        {
            return (string)typeof(Configuration).InvokeMember("Decrypt",
                BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                null,
                this,
                new object[] { value });
        }

        /// <summary>
        /// Looks up a static non-public member named "Encrypt" on Configuration through reflection
        /// and returns its result cast to string.
        /// </summary>
        private string Encrypt(string value)
        {
            return (string)typeof(Configuration).InvokeMember("Encrypt",
                BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                null,
                this,
                new object[] { value });
        }

        /// <summary>
        /// Backed by cfz. The private setter means only this class replaces it, through
        /// InitStorageContext.
        /// </summary>
        public FolderContext StorageContext
        {
            get { return cfz; }
            private set { cfz = value; }
        }

        /// <summary>
        /// Initializes the Configuration Storage Context
        /// </summary>
        public void InitStorageContext()
        {
            // Built from StorageLocation and StorageLocationFolder, so it has to be called again
            // whenever those change. Load, Save and SaveXml each do so.
            StorageContext = new FolderContext(StorageLocation, StorageLocationFolder);
        }

        /// <summary>
        /// Writes one XML attribute for each public property marked with the given provider
        /// attribute type, using the property name as the attribute name.
        /// </summary>
        private void WriteNodes(XmlWriter writer, Type type)
        {
            var props = typeof(Configuration).GetProperties().Where(i => i.GetCustomAttributes(type, true).Length > 0);
            foreach (var propertyInfo in props)
            {
                // Only the first matching attribute is used. If it is not a
                // ConfigurationAttribute, the property is skipped with a warning, so no value is
                // written for it.
                var attribute = propertyInfo.GetCustomAttributes(type, true)[0] as ConfigurationAttribute;
                if (attribute == null)
                {
                    bje.Warn("ConfigurationAttribute not found on " + propertyInfo.Name);
                    continue;
                }

                string valueString = string.Empty;

                // List and pair-list properties go through ConfigurationHelper, and ReadNodes
                // reverses this with the matching Deserialize call. A null list is written as an
                // empty attribute.
                if (propertyInfo.PropertyType == typeof(List<string>))
                {
                    if (propertyInfo.GetValue(this, null) is List<string> strings)
                        valueString = ConfigurationHelper.SerializeList(strings);
                    else
                        bje.Warn("Settings property is null: " + propertyInfo.Name + " which will be ignored.");
                }
                else if (propertyInfo.PropertyType == typeof(List<int>))
                {
                    if (propertyInfo.GetValue(this, null) is List<int> ints)
                        valueString = ConfigurationHelper.SerializeList(ints);
                    else
                        bje.Warn("Settings property is null: " + propertyInfo.Name + " which will be ignored.");
                }
                else if (propertyInfo.PropertyType == typeof(List<NameValueStringPair>))
                {
                    if (propertyInfo.GetValue(this, null) is List<NameValueStringPair> nameValuePairs)
                        valueString = ConfigurationHelper.SerializeNameValuePairs(nameValuePairs);
                    else
                        bje.Warn("Settings property is null: " + propertyInfo.Name + " which will be ignored.");
                }
                else if (propertyInfo.PropertyType == typeof(DateTime))
                {
                    if (propertyInfo.GetValue(this, null) is DateTime dateTime)
                    {
                        // DateTime is stored as its tick count, which ReadNodes turns back into a
                        // DateTime with new DateTime(ticks).
                        valueString = dateTime.Ticks.ToString();
                    }
                    else
                        bje.Warn("Settings property is null: " + propertyInfo.Name + " which will be ignored.");
                }
                else if (attribute.SerializeAsJson)
                {
                    if (propertyInfo.GetValue(this, null) != null)
                    {
                        valueString = JsonConvert.SerializeObject(propertyInfo.GetValue(this, null));
                    }
                    else
                        bje.Warn("Settings property is null: " + propertyInfo.Name + " which will be ignored.");
                }
                else
                {
                    // All other types use ToString. A null value becomes an empty attribute
                    // through the coalesce below.
                    valueString = propertyInfo.GetValue(this, null)?.ToString();
                }

                var value = valueString ?? string.Empty;

                // Sanitizing needs both the instance-wide Sanitize flag and the property's own
                // flag, and it blanks the value, which takes precedence over encryption.
                if (Sanitize && attribute.Sanitize)
                {
                    value = string.Empty;
                }
                else if (attribute.Encrypt)
                {
                    value = Encrypt(valueString);
                }

                writer.WriteAttributeString(propertyInfo.Name, value);
            }
        }

        /// <summary>
        /// Reads the attributes of the current provider element and assigns each one whose name
        /// exactly matches (case-sensitive) a property marked with the given attribute type. Other
        /// attributes are ignored.
        /// </summary>
        private void ReadNodes(XmlReader reader, Type type)
        {
            var props =
                typeof(Configuration).GetProperties()
                    .Where(i => i.GetCustomAttributes(type, true).Length > 0)
                    .ToList();

            while (reader.MoveToNextAttribute())
            {
                var propertyInfo = props.Find(i => i.Name.Equals(reader.Name));

                if (propertyInfo != null)
                {
                    var attribute = propertyInfo.GetCustomAttributes(type, true)[0] as ConfigurationAttribute;

                    if (propertyInfo.PropertyType.IsEnum)
                    {
                        // An enum value that does not parse falls back to the enum's zero value
                        // instead of failing the load.
                        try { propertyInfo.SetValue(this, Enum.Parse(propertyInfo.PropertyType, reader.Value), null); }
                        catch { propertyInfo.SetValue(this, Enum.ToObject(propertyInfo.PropertyType, 0), null); }

                    }
                    else if (propertyInfo.PropertyType.Equals(typeof(List<string>)))
                    {
                        propertyInfo.SetValue(this, mireza.Common.ConfigurationHelper.DeserializeList(reader.Value),
                            null);
                    }
                    else if (propertyInfo.PropertyType.Equals(typeof(List<int>)))
                    {
                        propertyInfo.SetValue(this, mireza.Common.ConfigurationHelper.DeserializeListInt(reader.Value), null);
                    }
                    else if (propertyInfo.PropertyType.Equals(typeof(List<NameValueStringPair>)))
                    {
                        propertyInfo.SetValue(this, mireza.Common.ConfigurationHelper.DeserializeNameValuePairs(reader.Value),
                            null);
                    }
                    else if (propertyInfo.PropertyType.Equals(typeof(int)))
                    {
                        // int, long, bool and Guid are parsed strictly. A malformed value throws,
                        // and LoadXml turns that into a load failure.
                        propertyInfo.SetValue(this, int.Parse(reader.Value), null);
                    }
                    else if (propertyInfo.PropertyType.Equals(typeof(long)))
                    {
                        propertyInfo.SetValue(this, long.Parse(reader.Value), null);
                    }
                    else if (propertyInfo.PropertyType.Equals(typeof(bool)))
                    {
                        propertyInfo.SetValue(this, bool.Parse(reader.Value), null);
                    }
                    else if (propertyInfo.PropertyType.Equals(typeof(DateTime)))
                    {
                        propertyInfo.SetValue(this, new DateTime(long.Parse(reader.Value)), null);
                    }
                    else if (propertyInfo.PropertyType.Equals(typeof(Guid)))
                    {
                        propertyInfo.SetValue(this, Guid.Parse(reader.Value), null);
                    }
                    else if (attribute.SerializeAsJson)
                    {
                        propertyInfo.SetValue(this, JsonConvert.DeserializeObject(reader.Value, propertyInfo.PropertyType),
                            null);
                    }
                    else
                    {
                        // Only values that reach this final string branch are decrypted when the
                        // attribute's Encrypt flag is set.
                        propertyInfo.SetValue(this, attribute.Encrypt ? Decrypt(reader.Value) : reader.Value, null);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one provider's attributes in an element of the given name; the element name must
        /// match a case in ReadProviders to be read back.
        /// </summary>
        private void WriteElement(XmlWriter writer, string elementName, Type type)
        {
            writer.WriteStartElement(elementName);
            WriteNodes(writer, type);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The root element's Version, EncryptPasswords and ApplicationName attributes are the ones
        /// ReadXml reads back before reading the providers.
        /// </summary>
        private void WriteXml(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteComment("Saved configuration");

            // The Version attribute is the running application's version at save time, not the
            // version read from the profile.
            writer.WriteStartElement("Settings");
            writer.WriteAttributeString("Version", VersionHelper.GetAppVersion().ToString());
            writer.WriteAttributeString("EncryptPasswords", EncryptPasswords.ToString());
            writer.WriteAttributeString("ApplicationName", ApplicationName);

            writer.WriteStartElement("Providers");
            WriteElement(writer, "GMail", typeof(GMailSettingAttribute));
            WriteElement(writer, "Exchange", typeof(ExchangeSettingAttribute));
            WriteElement(writer, "ExchangeWebServices", typeof(ExchangeWsSettingAttribute));
            WriteElement(writer, "ExchangeWebServicesExport", typeof(ExchangeWsExportSettingAttribute));
            WriteElement(writer, "GroupWise", typeof(GroupWiseSettingAttribute));
            WriteElement(writer, "Notes", typeof(NotesSettingAttribute));
            WriteElement(writer, "Scalix", typeof(ScalixSettingAttribute));
            WriteElement(writer, "Zimbra", typeof(ZimbraSettingAttribute));
            WriteElement(writer, "FileSystem", typeof(FileSystemSettingAttribute));
            WriteElement(writer, "DropBoxExport", typeof(DropboxExportSettingAttribute));
            WriteElement(writer, "DropBoxImport", typeof(DropboxImportSettingAttribute));
            WriteElement(writer, "BoxExport", typeof(BoxExportSettingAttribute));
            WriteElement(writer, "GoogleExport", typeof(GoogleExportSettingAttribute));
            WriteElement(writer, "ImapProvider", typeof(ImapSettingAttribute));
            WriteElement(writer, "ConsumerGmail", typeof(ConsumerGmailSettingAttribute));
            WriteElement(writer, "ConsumerOutlook", typeof(ConsumerOutlookSettingAttribute));
            WriteElement(writer, "ConsumerYahoo", typeof(ConsumerYahooSettingAttribute));
            WriteElement(writer, "GoogleVault", typeof(GoogleVaultSettingAttribute));
            WriteElement(writer, "Global", typeof(GlobalSettingAttribute));
            WriteElement(writer, "SharePointOnPremise", typeof(SharePointOnPremiseExportSettingAttribute));
            writer.WriteEndElement();

            // Agents follows Providers inside the root element.
            WriteUsers(writer);

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Sorts both user lists in place before writing, so saving changes the order of the
        /// in-memory lists. An error writing any user is logged with its export and import names
        /// and rethrown, which aborts the save.
        /// </summary>
        private void WriteUsers(XmlWriter writer)
        {
            UserConfigurations.Sort();
            writer.WriteStartElement("Agents");

            foreach (var config in UserConfigurations)
            {
                try
                {
                    config.WriteUser(writer);
                }
                catch (Exception e)
                {
                    bje.Error(e, "Error: WriteUser: " + config.ExportName + ", to: " + config.ImportName + ".");
                    throw;
                }
            }

            // Non-migrating users are written into the same Agents element, after the migrating
            // ones; a null list is skipped.
            if (NoneMigratingUserConfigurations != null)
            {
                NoneMigratingUserConfigurations.Sort();
                foreach (var config in NoneMigratingUserConfigurations)
                {
                    try
                    {
                        config.WriteUser(writer);
                    }
                    catch (Exception e)
                    {
                        bje.Error(e, "Error: WriteUser: " + config.ExportName + ", to: " + config.ImportName);
                        throw;
                    }
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// MoveToContent moves to the root element so its attributes can be read. Empty attributes
        /// and attribute names not handled here are skipped.
        /// </summary>
        private void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            while (reader.MoveToNextAttribute())
            {
                if (!string.IsNullOrEmpty(reader.Value))
                    switch (reader.Name)
                    {
                        case "Version":
                            // The profile's saved version is kept in bjf, and its ApplicationName
                            // attribute is assigned to Id.
                            bjf = new Version(reader.Value);
                            break;
                        case "ApplicationName":
                            Id = reader.Value;
                            break;
                        case "EncryptPasswords":
                            EncryptPasswords = bool.Parse(reader.Value);
                            break;
                    }
            }

            ReadProviders(reader);
        }

        /// <summary>
        /// Reads forward through the rest of the document, dispatching each element by name to the
        /// matching provider reader. Elements with no case, such as Providers itself, are passed
        /// over, and their children are still visited. The order of elements in the file does not
        /// matter.
        /// </summary>
        private void ReadProviders(XmlReader reader)
        {
            while (!reader.EOF)
            {
                reader.Read();
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case "Notes":
                        ReadNodes(reader, typeof(NotesSettingAttribute));
                        break;
                    case "Global":
                        ReadNodes(reader, typeof(GlobalSettingAttribute));
                        break;
                    case "Exchange":
                        ReadNodes(reader, typeof(ExchangeSettingAttribute));
                        break;
                    case "ExchangeWebServices":
                        ReadNodes(reader, typeof(ExchangeWsSettingAttribute));
                        break;
                    case "ExchangeWebServicesExport":
                        ReadNodes(reader, typeof(ExchangeWsExportSettingAttribute));
                        break;
                    case "GroupWise":
                        ReadNodes(reader, typeof(GroupWiseSettingAttribute));
                        break;
                    case "Scalix":
                        ReadNodes(reader, typeof(ScalixSettingAttribute));
                        break;
                    case "Zimbra":
                        ReadNodes(reader, typeof(ZimbraSettingAttribute));
                        break;
                    case "FileSystem":
                        ReadNodes(reader, typeof(FileSystemSettingAttribute));
                        break;
                    case "DropBoxImport":
                        ReadNodes(reader, typeof(DropboxImportSettingAttribute));
                        break;
                    case "DropBoxExport":
                        ReadNodes(reader, typeof(DropboxExportSettingAttribute));
                        break;
                    case "BoxExport":
                        ReadNodes(reader, typeof(BoxExportSettingAttribute));
                        break;
                    case "GMail":
                        ReadNodes(reader, typeof(GMailSettingAttribute));
                        break;
                    case "GoogleExport":
                        ReadNodes(reader, typeof(GoogleExportSettingAttribute));
                        break;
                    case "ImapProvider":
                        ReadNodes(reader, typeof(ImapSettingAttribute));
                        break;
                    case "ConsumerGmail":
                        ReadNodes(reader, typeof(ConsumerGmailSettingAttribute));
                        break;
                    case "ConsumerOutlook":
                        ReadNodes(reader, typeof(ConsumerOutlookSettingAttribute));
                        break;
                    case "ConsumerYahoo":
                        ReadNodes(reader, typeof(ConsumerYahooSettingAttribute));
                        break;
                    case "GoogleVault":
                        ReadNodes(reader, typeof(GoogleVaultSettingAttribute));
                        break;
                    case "Agents":
                        ReadUsers(reader);
                        break;
                    case "SharePointOnPremise":
                        ReadNodes(reader, typeof(SharePointOnPremiseExportSettingAttribute));
                        break;
                }
            }
        }

        /// <summary>
        /// Each Agents element that is met yields one new UserConfiguration, parsed from the reader
        /// by ParseUser and added to UserConfigurations.
        /// </summary>
        private void ReadUsers(XmlReader reader)
        {
            var user = new UserConfiguration(this);
            user.ParseUser(reader);
            // ReSharper disable once PossibleNullReferenceException
            UserConfigurations.Add(user);
        }

        /// <summary>
        /// Builds the list of configurations to process. Every selected non-public-folder
        /// configuration is kept. Public-folder configurations are grouped by ImportName and
        /// ObjectType, and each group is merged into its first member.
        /// </summary>
        public List<UserConfiguration> ResolveUserConfigurations(IList<UserConfiguration> allUserConfigs, bool selectedOnly)
        {
            var configs = new List<UserConfiguration>();

            var processedPublicFolders = new HashSet<string>();

            // With selectedOnly true, only configurations with ProcessUser set are considered;
            // otherwise all of them are.
            var userConfigsSelected =
                selectedOnly ? allUserConfigs.Where(i => i.ProcessUser).ToList() : allUserConfigs.ToList();


            configs = userConfigsSelected.Where(i => !i.ExportObjectType.Equals(UserType.PublicFolder)).ToList();

            // Collects the import names of the non-public-folder entries so that a public-folder
            // group with the same import name is dropped.
            foreach (var processedImportName in configs.Select(i => i.ImportName))
            {
                processedPublicFolders.Add(processedImportName);
            }

            // For example, public-folder entries with export names "/a" and "/b", both importing
            // to "pf1" with the same ObjectType, form one group. Its first entry gets
            // PublicFolderPaths ["/a", "/b"] and is added once. The same ImportName with a
            // different ObjectType forms a separate group.
            var publicFolders =
                userConfigsSelected.Where(
                        i => i.ExportObjectType.Equals(UserType.PublicFolder)).ToList()
                    .GroupBy(i => new
                    {
                        i.ImportName,
                        i.ObjectType,
                    }, (i, t) => new
                    {
                        pfPath = i.ImportName,
                        pfGroup = t.ToList()
                    }).ToList();

            foreach (var publicFolder in publicFolders)
            {
                var pf = publicFolder.pfGroup[0];

                // The set is not updated inside this loop, so groups that share an ImportName but
                // differ in ObjectType are each added. The HashSet uses the default case-sensitive
                // string comparison.
                if (!processedPublicFolders.Contains(pf.ImportName))
                {
                    pf.PublicFolderPaths = publicFolder.pfGroup.Select(i => i.ExportName).ToList();
                    configs.Add(pf);
                }
            }

            return configs;
        }
    }

    /// <summary>
    /// Per-property flags read by WriteNodes and ReadNodes. Encrypt encrypts the saved value,
    /// SerializeAsJson stores it as JSON, and Sanitize blanks it when the configuration's Sanitize
    /// flag is on.
    /// </summary>
    public class ConfigurationAttribute : Attribute
    {
        public ConfigurationAttribute()
        {
        }
        public bool Encrypt { get; set; }

        public bool SerializeAsJson { get; set; }

        public bool Sanitize { get; set; }
    }
}
