using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.ConfigSection;
using mireza.Migration.Core.ConfigSection.PartialMigration;
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Configuration class holding settings as well as import and export URL of servers/files.
    /// </summary>
    public partial class Configuration
    {
        #region private fields

        public FolderContext StorageContext
        {
            get { return cyb; }
            private set { cyb = value; }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Throws PlatformNotSupported when migration config doesn't match local machine.
        /// </summary>
        private void ThrowIfMigrationPlatformNoLongerSupported()
        {
            switch (MigrationPlatform)
            {
                case MigrationPlatformExport.ConsumerGmail:
                case MigrationPlatformExport.ConsumerOutlook:
                case MigrationPlatformExport.ConsumerYahoo:
                    throw new PlatformNotSupportedException(@"Migration platforms 'Consumer Gmail, Consumer Outlook, Consumer Yahoo' have been removed, please export this configuration directly from an earlier version, such as 3.22.7.0.");

                case MigrationPlatformExport.SharePoint2007:
                case MigrationPlatformExport.SharePoint2010:
                    throw new PlatformNotSupportedException(@"Migration platforms 'SharePoint 2007, SharePoint 2010' have been removed, please export this configuration directly from an earlier version, such as 3.22.7.0.");

                case MigrationPlatformExport.SharePoint2013:
                case MigrationPlatformExport.SharePoint2016:
                    throw new PlatformNotSupportedException(@"Migration platforms 'SharePoint OnPrem' replaced 'SharePoint 2013' and 'SharePoint 2016'  ");

                default:
                    break;
            }
        }

        private string Encrypt(string s)
        {
            if (EncryptPasswords)
            {
                return s.Encrypt();
            }
            return s;
        }

        private string Decrypt(string s)
        {
            if (EncryptPasswords)
            {
                return s.Decrypt();
            }
            return s;
        }

        /// <summary>
        /// Creates and intializes the storage context for export file operations.
        /// </summary>
        public void InitStorageContext()
        {
            StorageContext = new FolderContext(StorageLocation, StorageLocationFolder);
        }

        private void WriteSettings(XmlWriter xwritter, IEnumerable<PropertyInfo> properties, object given)
        {
            if (given == null) { given = this; }
            foreach (var prop in properties)
            {

                var attr = prop.GetCustomAttributes(typeof(ConfigurationAttribute), true).First() as ConfigurationAttribute;
                if (attr == null)
                {
                    byz.Warn("Encountered attribute without ConfigurationAttribute", prop.Name);
                    continue;
                }

                var val = string.Empty;
                if (prop.PropertyType == typeof(List<string>))
                {
                    // list of string
                    var list = prop.GetValue(given, null) as List<string>;
                    if (list != null)
                    {
                        val = ConfigurationHelper.SerializeList(list);
                    }
                    else
                    {
                        byz.Warn($"List<string> encountered attribute with null value while mandatory", prop.Name);
                    }
                }
                else if (prop.PropertyType == typeof(List<int>))
                {
                    // list of int
                    var list = prop.GetValue(given, null) as List<int>;
                    if (list != null)
                    {
                        val = ConfigurationHelper.SerializeList(list);
                    }
                    else
                    {
                        byz.Warn($"List<string> encountered attribute with null value while mandatory", prop.Name);
                    }
                }
                else if (prop.PropertyType == typeof(List<NameValueStringPair>))
                {
                    var list = prop.GetValue(given, null) as List<NameValueStringPair>;
                    if (list != null)
                    {
                        val = ConfigurationHelper.SerializeNameValuePairs(list);
                    }
                    else
                    {
                        byz.Warn($"List<NameValueStringPair> encountered attribute with null value while mandatory", prop.Name);
                    }
                }
                else if (prop.PropertyType == typeof(DateTime))
                {
                    // date time
                    var obj = prop.GetValue(given, null);
                    if (obj is DateTime)
                    {
                        var date = (DateTime)obj;
                        val = date.Ticks.ToString();
                    }
                    else
                    {
                        byz.Warn($" DateTime encountered attribute while not a DateTime value.", prop.Name);
                    }
                }
                else if (attr.SerializeAsJson)
                {
                    // serialized as json
                    var value = prop.GetValue(given, null);
                    if (value != null)
                    {
                        val = JsonConvert.SerializeObject(value);
                    }
                    else
                    {
                        byz.Warn($" SerializeAsJson encountered attribute with null value while mandatory.", prop.Name);
                    }
                }
                else
                {
                    // string serialized otherwise
                    val = prop.GetValue(given, null)?.ToString();
                }


                var strVal = val ?? string.Empty;
                if (Sanitize && attr.Sanitize)
                {
                    // sensitive values are cleared.
                    strVal = string.Empty;
                }
                else if (attr.Encrypt)
                {
                    // encrypt which yields empty string anyway if value is empty.
                    strVal = Encrypt(val);
                }
                xwritter.WriteAttributeString(prop.Name, strVal);
            }
        }

        /// <summary>
        /// Read a migration settings from given <paramref name="reader"/> that match <paramref name="configType"/> <see cref="Type"/>.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="configType"></param>
        private void ReadSettings(XmlReader reader, Type configType)
        {
            // only use those that match required attributes
            var props = typeof(Configuration).GetProperties().Where(e => e.GetCustomAttributes(configType, true).Length > 0).ToList();
            ReadSettings(reader, configType, props, this);
        }

        private void ReadSettings<T>(XmlReader reader, Type configType, T given) where T : new()
        {
            // only use those that match required attributes
            var typeProperties = typeof(T).GetProperties();
            var props = typeProperties.Where(e => e.GetCustomAttributes(configType, true).Length > 0).ToList();
            ReadSettings(reader, configType, props, given);
        }

        private void ReadSettings(XmlReader reader, Type configType, List<PropertyInfo> propsOfConfigType, object given)
        {
            while (reader.MoveToNextAttribute())
            {// Read the attributes.
                // find property in setting config class to set.
                var reference = propsOfConfigType.Find(e => e.Name.Equals(reader.Name));
                if (reference != null) // auto-implemented property.
                {
                    var attr = reference.GetCustomAttributes(configType, true).First() as ConfigurationAttribute;

                    if (reference.PropertyType.IsEnum)
                    {
                        try
                        {
                            reference.SetValue(given, Enum.Parse(reference.PropertyType, reader.Value), null);
                        }
                        catch
                        {
                            // if encountered value can't be parsed, we default to Null.
                            reference.SetValue(given, EnumUtil.GetDefaultValue(reference.PropertyType), null);
                        }
                    }
                    else if (reference.PropertyType.Equals(typeof(List<string>)))
                    {
                        reference.SetValue(given, ConfigurationHelper.DeserializeList(reader.Value), null);
                    }
                    else if (reference.PropertyType.Equals(typeof(List<int>)))
                    {
                        reference.SetValue(given, ConfigurationHelper.DeserializeListInt(reader.Value), null);
                    }
                    else if (reference.PropertyType.Equals(typeof(List<NameValueStringPair>)))
                    {
                        reference.SetValue(given, ConfigurationHelper.DeserializeNameValuePairs(reader.Value), null);
                    }
                    else if (reference.PropertyType.Equals(typeof(int)))
                    {
                        reference.SetValue(given, int.Parse(reader.Value), null);
                    }
                    else if (reference.PropertyType.Equals(typeof(long)))
                    {
                        reference.SetValue(given, long.Parse(reader.Value), null);
                    }
                    else if (reference.PropertyType.Equals(typeof(long?)))
                    {
                        if (!string.IsNullOrEmpty(reader.Value))
                        {
                            reference.SetValue(given, long.Parse(reader.Value), null);
                        }
                    }
                    else if (reference.PropertyType.Equals(typeof(bool)))
                    {
                        reference.SetValue(given, bool.Parse(reader.Value), null);
                    }
                    else if (reference.PropertyType.Equals(typeof(DateTime)))
                    {
                        reference.SetValue(given, new DateTime(long.Parse(reader.Value)), null);
                    }
                    else if (reference.PropertyType.Equals(typeof(Guid)))
                    {
                        reference.SetValue(given, Guid.Parse(reader.Value), null);
                    }
                    else if (attr.SerializeAsJson)
                    {
                        reference.SetValue(given, JsonConvert.DeserializeObject(reader.Value, reference.PropertyType), null);
                    }
                    else
                    {
                        reference.SetValue(given, attr.Encrypt ? Decrypt(reader.Value) : reader.Value, null);
                    }
                }
            }
        }

        private void WriteSettingShape(XmlWriter xtw, string marker, Type attr)
        {
            // store a setting element
            xtw.WriteStartElement(marker);
            WriteSettings(xtw, typeof(Configuration).GetProperties().Where(e => e.GetCustomAttributes(attr, true).Length > 0), null);
            xtw.WriteEndElement();
        }

        private void WriteSettingShape<T>(XmlWriter xtw, string marker, Type attr, T given) where T : new()
        {
            // store a setting element
            xtw.WriteStartElement(marker);
            var propsOfAttrType = typeof(T).GetProperties().Where(e => e.GetCustomAttributes(attr, true).Length > 0);

            WriteSettings(xtw, propsOfAttrType, given);
            xtw.WriteEndElement();
        }


        private void WriteConfig(XmlWriter xtw)
        {
            //root
            xtw.WriteStartDocument();
            xtw.WriteComment(@"Google Apps Migration for Microsoft Outlook configuration file.");
            xtw.WriteStartElement(@"GAMConfiguration");
            xtw.WriteAttributeString(@"version", VersionHelper.GetAppVersion().ToString());
            xtw.WriteAttributeString(@"encryptPasswords", EncryptPasswords.ToString());
            xtw.WriteAttributeString(@"applicationName", ApplicationName);

            // main
            xtw.WriteAttributeString(@"configurationName", ConfigurationName);
            xtw.WriteAttributeString(@"migrationPhase", MigrationPhase.ToString());
            xtw.WriteAttributeString(@"lastMigrationStartTime", LastMigrationStartTime.ToString());

            // start settings
            xtw.WriteStartElement(@"Settings");

            // gmail
            WriteSettingShape(xtw, @"GMailSetting", typeof(GMailSettingAttribute));

            // exchange
            WriteSettingShape(xtw, @"ExchangeSetting", typeof(ExchangeSettingAttribute));

            // exchange
            WriteSettingShape(xtw, @"ExchangeWsSetting", typeof(ExchangeWsSettingAttribute));

            // exchange
            WriteSettingShape(xtw, @"ExchangeWsExportSetting", typeof(ExchangeWsExportSettingAttribute));

            // groupwise
            WriteSettingShape(xtw, @"GroupwiseSetting", typeof(GroupWiseSettingAttribute));

            // Notes
            WriteSettingShape(xtw, @"NotesSetting", typeof(NotesSettingAttribute));

            // scalix
            WriteSettingShape(xtw, @"ScalixSetting", typeof(ScalixSettingAttribute));

            // zimbra
            WriteSettingShape(xtw, @"ZimbraSetting", typeof(ZimbraSettingAttribute));

            // file system
            WriteSettingShape(xtw, @"FileSystemSetting", typeof(FileSystemSettingAttribute));

            // dropbox export
            WriteSettingShape(xtw, @"DropboxExportSetting", typeof(DropboxExportSettingAttribute));

            // dropbox import
            WriteSettingShape(xtw, @"DropboxImportSetting", typeof(DropboxImportSettingAttribute));

            // Box.com sync files
            WriteSettingShape(xtw, @"BoxExportSetting", typeof(BoxExportSettingAttribute));

            // google drive documents
            WriteSettingShape(xtw, @"GoogleExportSetting", typeof(GoogleExportSettingAttribute));

            // IMAP Setting
            WriteSettingShape(xtw, @"ImapSetting", typeof(ImapSettingAttribute));

            // Oracle Communications Messaging Server settings
            WriteSettingShape(xtw, @"OracleCommunicationsSetting", typeof(OracleCommunicationsSettingAttribute));

            // Google Vault settings
            WriteSettingShape(xtw, @"GoogleVaultSetting", typeof(GoogleVaultSettingAttribute));


            // Global settings
            WriteSettingShape(xtw, @"GlobalSetting", typeof(GlobalSettingAttribute));

            // AzureStorage settings
            WriteSettingShape(xtw, @"AzureStorageSetting", typeof(AzureStorageSettingsAttribute));

            // GoogleStorage settings
            WriteSettingShape(xtw, @"GoogleCloudStorageSetting", typeof(GoogleCloudStorageSettingsAttribute));

            // GoogleTakeout settings
            WriteSettingShape(xtw, @"GoogleTakeoutSetting", typeof(GoogleTakeoutSettingsAttribute));

            // AmazonStorage settings
            WriteSettingShape(xtw, @"AmazonStorageSetting", typeof(AmazonStorageSettingsAttribute));

            // SharePointOnPremise settings
            WriteSettingShape(xtw, @"SharepointOnpremSetting", typeof(SharePointOnPremiseExportSettingAttribute));

            // Deprovisioning settings.
            WriteSettingShape(xtw, @"DeprovisionSetting", typeof(DeprovisioningAttribute), Deprovisioning);

            // Maas settings.
            WriteSettingShape(xtw, @"MaasSetting", typeof(MaasSettingsAttribute), MaasSettings);

            // Backup-Restore settings.
            WriteSettingShape(xtw, @"BackupRestoreSetting", typeof(BackupRestoreAttribute), BackupRestoreSettings);

            // store partial migration settings.
            WritePartialMigrationSettings(xtw);

            //end settings
            xtw.WriteEndElement();

            // store users.
            WriteUserConfig(xtw);

            xtw.WriteEndElement();
            xtw.WriteEndDocument();
        }

        /// <summary>
        /// Writes out partial migration settings.
        /// </summary>
        /// <param name="xtw"></param>
        private void WritePartialMigrationSettings(XmlWriter xtw)
        {
            if (IsPartialMigration)
            {
                xtw.WriteStartElement(@"PartialMigration");

                xtw.WriteAttributeString(@"Enabled", PartialMigration.Enabled.ToString());

                WriteConfigArray(PartialMigration.Documents, @"PartialDocumentLabel", ref xtw);
                WriteConfigArray(PartialMigration.Mails, @"PartialMailLabel", ref xtw);
                WriteConfigArray(PartialMigration.Chats, @"PartialChatLabel", ref xtw);

                xtw.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes out Users section
        /// </summary>
        /// <param name="xtw"></param>
        private void WriteUserConfig(XmlWriter xtw)
        {
            UserConfigurations.Sort();
            xtw.WriteStartElement(@"Users");
            foreach (var userConfig in UserConfigurations)
            {
                try
                {
                    userConfig.WriteUser(xtw);
                }
                catch (Exception exc)
                {
                    byz.Error(exc, $"Failed to write out UserConfiguration for User {userConfig.ExportName} to {userConfig.ImportName} ");
                    throw;
                }
            }
            if (NoneMigratingUserConfigurations != null)
            {
                NoneMigratingUserConfigurations.Sort();
                foreach (var userConfig in NoneMigratingUserConfigurations)
                {
                    try
                    {
                        userConfig.WriteUser(xtw);
                    }
                    catch (Exception exc)
                    {
                        byz.Error(exc, $"Failed to write out UserConfiguration for non-migrating User {userConfig.ExportName} to {userConfig.ImportName} ");
                        throw;
                    }
                }
            }
            xtw.WriteEndElement(); // </Users>
        }


        /// <summary>
        /// Read all properties of root element of XmlReader (assumes reader is sitting at root.)
        /// </summary>
        /// <param name="reader"></param>
        private void ReadAttributes(XmlReader reader)
        {
            reader.MoveToContent();
            while (reader.MoveToNextAttribute()) // Read the attributes.
            {
                if (!string.IsNullOrEmpty(reader.Value))
                {
                    switch (reader.Name)
                    {
                        case @"version":
                            bza = new Version(reader.Value);
                            break;
                        case @"applicationName":
                            // for usage and versioning reporting only.
                            Id = reader.Value;
                            break;
                        case @"encryptPasswords":
                            EncryptPasswords = bool.Parse(reader.Value);
                            break;
                        case @"configurationName":
                            ConfigurationName = reader.Value;
                            break;
                        case @"migrationPhase":
                            MigrationPhase phase;
                            if (Enum.TryParse(reader.Value, true, out phase))
                            {
                                MigrationPhase = phase;
                            }
                            break;
                        case @"lastMigrationStartTime":
                            LastMigrationStartTime = ParseDateTime(reader.Value);
                            break;
                    }
                }
            }
            ReadPartialMigrationSettings(reader);
        }

        private static DateTime ParseDateTime(string dateString)
        {
            if (DateTime.TryParse(dateString, out var dateTime))
            {
                return dateTime;
            }
            else
            {
                return DateTimeUtility.EpochTime;
            }
        }

        /// <summary>
        /// Reads setting elements, partial migration settings and users.
        /// </summary>
        /// <param name="reader"></param>
        private void ReadPartialMigrationSettings(XmlReader reader)
        {
            PartialMigration.Clear();
            while (!reader.EOF)
            {
                // Read next node.
                reader.Read();

                // skip non-Element nodes.
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                var nodeName = reader.Name;
                switch (nodeName)
                {
                    case "GlobalSetting":
                        ReadSettings(reader, typeof(GlobalSettingAttribute));
                        break;
                    case "ExchangeSetting":
                        ReadSettings(reader, typeof(ExchangeSettingAttribute));
                        break;
                    case "ExchangeWsSetting":
                        ReadSettings(reader, typeof(ExchangeWsSettingAttribute));
                        break;
                    case "AzureStorageSetting":
                        ReadSettings(reader, typeof(AzureStorageSettingsAttribute));
                        break;
                    case "AmazonStorageSetting":
                        ReadSettings(reader, typeof(AmazonStorageSettingsAttribute));
                        break;

                    case "GoogleCloudStorageSetting":
                        ReadSettings(reader, typeof(GoogleCloudStorageSettingsAttribute));
                        break;

                    case "ExchangeWsExportSetting":
                        ReadSettings(reader, typeof(ExchangeWsExportSettingAttribute));
                        break;

                    case "GroupwiseSetting":
                        ReadSettings(reader, typeof(GroupWiseSettingAttribute));
                        break;

                    // Lotus Notes
                    case "NotesSetting":
                        ReadSettings(reader, typeof(NotesSettingAttribute));
                        break;

                    case "ScalixSetting":
                        ReadSettings(reader, typeof(ScalixSettingAttribute));
                        break;
                    case "ZimbraSetting":
                        ReadSettings(reader, typeof(ZimbraSettingAttribute));
                        break;

                    case "FileSystemSetting":
                        ReadSettings(reader, typeof(FileSystemSettingAttribute));
                        break;

                    case "DropboxImportSetting":
                        ReadSettings(reader, typeof(DropboxImportSettingAttribute));
                        break;

                    case "DropboxExportSetting":
                        ReadSettings(reader, typeof(DropboxExportSettingAttribute));
                        break;

                    case "BoxExportSetting":
                        ReadSettings(reader, typeof(BoxExportSettingAttribute));
                        break;

                    // GMAIL
                    case "GMailSetting":
                        ReadSettings(reader, typeof(GMailSettingAttribute));
                        break;

                    // Google export
                    case "GoogleExportSetting":
                        ReadSettings(reader, typeof(GoogleExportSettingAttribute));
                        break;

                    // IMAP
                    case "ImapSetting":
                        ReadSettings(reader, typeof(ImapSettingAttribute));
                        break;

                    // Oracle Communications
                    case "OracleCommunicationsSetting":
                        ReadSettings(reader, typeof(OracleCommunicationsSettingAttribute));
                        break;

                    // Google Vault 
                    case "GoogleVaultSetting":
                        ReadSettings(reader, typeof(GoogleVaultSettingAttribute));
                        break;

                    case "GoogleTakeoutSetting":
                        ReadSettings(reader, typeof(GoogleTakeoutSettingsAttribute));
                        break;

                    case "User":
                        ReadUserConfiguration(reader);
                        break;
                    case "SharepointOnpremSetting":
                        ReadSettings(reader, typeof(SharePointOnPremiseExportSettingAttribute));
                        break;

                    case "DeprovisionSetting":
                        ReadSettings<Deprovisioning>(reader, typeof(DeprovisioningAttribute), Deprovisioning);
                        break;

                    case "MaasSetting":
                        ReadSettings<MaasSettings>(reader, typeof(MaasSettingsAttribute), MaasSettings);
                        break;
                    case @"BackupRestoreSetting":
                        ReadSettings<BackupRestoreSettings>(reader, typeof(BackupRestoreAttribute), BackupRestoreSettings);
                        break;

                    case "PartialMigration":
                        ReadSettings<PartialMigration>(reader, typeof(PartialMigrationAttribute), PartialMigration);
                        break;

                    case "PartialDocumentLabel":
                        ReadConfigArray(reader, PartialMigration.Documents);
                        break;

                    case "PartialMailLabel":
                        ReadConfigArray(reader, PartialMigration.Mails);
                        break;

                    case "PartialChatLabel":
                        ReadConfigArray(reader, PartialMigration.Chats);
                        break;
                    default:
                        // unknown and will be ignore.
                        break;
                }
            }
        }

        private void ReadUserConfiguration(XmlReader reader)
        {
            var userConfig = new UserConfiguration(this);
            userConfig.ParseUser(reader);
            UserConfigurations.Add(userConfig);
        }

        /// <summary>
        /// Reads partial migration array.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="set"></param>
        private void ReadConfigArray(XmlReader reader, HashSet<string> set)
        {
            string value = reader.ReadElementContentAsString();
            set.Add(value);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Resolves destination user/path duplicates and fast tracks public folder paths.
        /// This will validate all duplicate user mappings just like the UI would do it.
        /// </summary>
        /// <param name="allUserConfigs"></param>
        /// <param name="selectedOnly"></param>
        /// <returns></returns>
        public List<UserConfiguration> ResolveUserConfigurations(IList<UserConfiguration> allUserConfigs, bool selectedOnly)
        {
            // all user migrating configs.
            var returnValue = new List<UserConfiguration>();

            // even for public folders we must ensure only export user is used when a shared mailbox is exported.
            UserConfiguration pfConfigEntity;

            // a working copy of dest users already seen.
            var destNames = new HashSet<string>();

            // users to consider user migrating. None migrating are mapping only entities.
            var usersToProcess = selectedOnly ?
                allUserConfigs.Where(e => e.ProcessUser).ToList() :
                allUserConfigs.ToList();


            // Go grab all non-public folders:
            returnValue = usersToProcess.Where(e => e.ObjectType != UserType.PublicFolder).ToList();

            // --- handle duplicate import user/paths properly ---
            // first add user migrating but non-public folder migration
            var newUserConfigs = returnValue.Select(e => e.ImportName);
            foreach (var n in newUserConfigs) { destNames.Add(n); }

            // for remaining PF migration users sort them by destination and add if not already taken.
            foreach (var p in usersToProcess.Where(e => e.ObjectType == UserType.PublicFolder)
                .ToList()
                .GroupBy(
                    config => config.ImportName,
                    (config, pfConfigs) => pfConfigs.ToList()).ToList())
            {
                pfConfigEntity = p[0];
                if (!destNames.Contains(pfConfigEntity.ImportName))
                {
                    pfConfigEntity.PublicFolderPaths = p.Select(e => e.ExportName).ToList();
                    returnValue.Add(pfConfigEntity);
                }
            }

            return returnValue;
        }

        private static void WriteConfigArray(HashSet<string> set, string tag, ref XmlWriter xtw)
        {
            foreach (var s in set)
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    xtw.WriteStartElement(tag);

                    xtw.WriteString(s);

                    xtw.WriteEndElement();
                }
            }
        }

        #endregion
    }
}
