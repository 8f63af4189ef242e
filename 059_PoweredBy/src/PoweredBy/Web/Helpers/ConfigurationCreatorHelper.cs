/*
 * Turns a configuration file uploaded to the temp folder into a stored configuration. The steps
 * run in this order: check that the file exists, load it into a Configuration, compare domains for
 * external API calls, find or create the project for the import domain, and reject a duplicate
 * name. The code then rewrites environment-specific settings, serializes and inserts the
 * configuration with its attached files and migration items, and asks the migration service to
 * create its database. The steps share instance state: _uploadedFilePath and _config are set by
 * the first two steps and read by the later ones, so the order matters. Expected failures store a
 * notification and return false. Unexpected exceptions are logged, audited and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.ConfigSection;
using mireza.Migration.Core.Enums;
using NLog;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Platforms;
using PoweredBy.Web.Common;
using PoweredBy.Web.Models.Projects;
using File = System.IO.File;
using NotificationMessage = PoweredBy.Domain.Localization.NotificationMessage;

namespace PoweredBy.Web.Helpers
{
    public partial class ConfigurationCreatorHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ConfigurationCreatorHelper));

        private readonly ICommonWebDependencies _dependencies;
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private readonly IConfigControllerDependencies _configControllerDependencies;
        private readonly IConnectionFactory _connectionFactory;

        /// <summary>
        /// Null until IsConfigLoadedSuccessfully runs. PlatformsMatch, TryGetProject and the
        /// field-setting steps dereference it, so they must run after loading.
        /// </summary>
        private Configuration _config;
        /// <summary>
        /// Holds the latest failure notification. Each SetNotification call replaces the previous
        /// one.
        /// </summary>
        private INotification _notification;
        private UploadConfigurationModel _data;
        private Guid _customerId;
        private string _uploadedFilePath;
        /// <summary>
        /// These file models are optional; a null one is skipped both when paths are assigned and
        /// when files are inserted. TryLoadSensitiveData is the shown way to build one from base64
        /// text.
        /// </summary>
        private ConfigurationFile _configCertificateFileModel;
        private ConfigurationFile _configJsonFileModel;
        private ConfigurationFile _exportPrivateKeyFileModel;
        private ConfigurationFile _importPrivateKeyFileModel;
        private ConfigurationFile _gmailWifToken;
        private ConfigurationFile _gmailExportWifToken;
        private ConfigurationFile _exportPfxCertificateFileModel;
        private ConfigurationFile _importPfxCertificateFileModel;

        public ConfigurationCreatorHelper( ICommonWebDependencies commonWebDependencies, IDataAccessDependencies dataAccessDependencies,
                                           IConfigControllerDependencies configControllerDependencies, IConnectionFactory connectionFactory,
                                           UploadConfigurationModel data, Guid customerId )
        {
            _dependencies = commonWebDependencies;
            _dataAccessDependencies = dataAccessDependencies;
            _configControllerDependencies = configControllerDependencies;
            _connectionFactory = connectionFactory;

            _data = data;
            _customerId = customerId;
        }

        /// <summary>
        /// Returns true only when every step passes, and model is set only then. notification is
        /// assigned in finally, so every return hands out the current _notification. On success no
        /// step sets it, so a fresh instance returns null.
        /// </summary>
        public bool CreateConfigurationFromUpload( out INotification notification, out UploadConfigurationResultModel model, bool externalApiCall = false )
        {
            model = null;

            try
            {
                if ( !IsUploadedFileValid() ) return false; //Load file contents to string, basic json data lifetime
                if ( !IsConfigLoadedSuccessfully() ) return false; //Build config from json
                // PlatformsMatch also replaces _data.ConfigurationName, so for API calls the
                // duplicate-name check below tests the generated name.
                if ( externalApiCall && !PlatformsMatch() ) return false; //check if project domain matches to the new config import key
                if ( !TryGetProject( out var project ) ) return false; //check if project retrieved by domain exists in app database
                if ( DoesConfigurationWithDefinedNameExistInProject( project.Id, _data.ConfigurationName ) )
                {
                    SetNotification( NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ConfigurationAlreadyExists" ),
                                     NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ConfigurationAlreadyExists_Details", _data.ConfigurationName ) );
                    return false;
                }

                // Passing 0 skips the import-platform remapping inside SetExchangeFields.
                SetExchangeFields( project.Domain, 0 );
                // Must follow SetExchangeFields, which blanks the Google paths; reversing the two
                // calls would erase the paths set for files that are present.
                SetGoogleFilesLocations();

                var migrationItems = ExtractMigrationItemsFromConfigData();

                // _config is serialized here, so later changes to _config would not reach the
                // stored entry.
                var configuration = GetConfigurationObject( project );
                SetLicenseKeyIfExists( project );

                if ( !configuration.MigrationItemsBatchType.HasValue )
                {
                    configuration.MigrationItemsBatchType = MigrationItemsBatchType.Default;
                }

                // The temp upload is removed before the database writes, so if a later step fails,
                // the data must be uploaded again.
                _configControllerDependencies.CommonDependencies.LocationManager.DeleteFile( _uploadedFilePath );

                // The configuration is inserted first because the files and migration items below
                // store its Id.
                _dataAccessDependencies.ConfigurationRepository.Insert( configuration, _configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId );
                InsertFilesToDatabase( configuration );

                // A false result here leaves the configuration and files already inserted; nothing
                // in this method removes them.
                if ( !InsertMigrationItems( migrationItems, configuration ) ) return false;

                // Database creation is sent through ServiceCaller, keyed by the new configuration
                // id and the current user's customer id.
                _configControllerDependencies.ServiceCaller.SendCommand( ( ) =>
                                                         {
                                                             _configControllerDependencies.MigrationService.CreateDatabase( configuration.Id.ToString(), _configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId.ToString(), false );
                                                         } );

                model = new UploadConfigurationResultModel
                        {
                            ConfigurationId = configuration.Id,
                            ProjectId = project.Id
                        };

                return true;
            }
            catch ( Exception ex )
            {
                _logger.Error( ex );
                _dependencies.AuditManager.AuditError( "ConfigurationCreatorHelper_Error_Exception_Raised", ex );
                throw;
            }
            finally
            {
                notification = _notification;
            }
        }

        private void SetNotification( NotificationMessage message, NotificationMessage details )
        {
            // Every notification from this class is Error level, with MetaType.None and the
            // default NotificationType.
            _notification = _dependencies.NotificationManager
                                         .CreateBuilder( _dependencies.UserInfoProvider )
                                         .Create( message,
                                                  details,
                                                  MetaType.None,
                                                  NotificationLevel.Error,
                                                  default( PoweredBy.Common.Notification.NotificationType ) );
        }

        private bool IsUploadedFileValid()
        {
            // Sets _uploadedFilePath, which the load step and the later deletion reuse;
            // CombineSafePath joins the uploaded relative path to the temp folder.
            _uploadedFilePath = PathUtility.CombineSafePath( _dependencies.LocationManager.GetTempFolder( false ), _data.ConfigurationFilePath );

            if ( File.Exists( _uploadedFilePath ) ) return true;

            SetNotification( NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ConfigurationCreationError" ),
                             NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_FileNotFound" ) );
            _logger.Error( "Attempting to loaded uploaded configuration file. File path: {0}", _uploadedFilePath );
            return false;
        }

        /// <summary>
        /// Public, and independent of the creation flow: it recomputes the path and leaves _config
        /// and _notification untouched. It returns null when the file is missing, and exceptions
        /// from Load are not caught here.
        /// </summary>
        public Configuration GetUploadedConfigurationFile()
        {
            string filePath = PathUtility.CombineSafePath( _dependencies.LocationManager.GetTempFolder( false ), _data.ConfigurationFilePath );

            if ( File.Exists( filePath ) )
            {
                var configuration = new Configuration();
                configuration.Load( filePath, false, false );
                return configuration;
            }

            _logger.Error( "Attempting to loaded uploaded configuration file. File path: {0}", filePath );
            return null;
        }

        private bool PlatformsMatch()
        {
            // Overwrites the user-supplied name with one built from the platform's enum
            // description.
            _data.ConfigurationName = string.Format( "Existing Configuration [{0}]", EnumNameConverter.GetDescription( typeof( MigrationPlatformExport ), _config.MigrationPlatform ) );

            // Only the customer's first project is compared; a customer with no project passes.
            var project = _dataAccessDependencies.ProjectRepository
                                                 .GetProjectsByCustomerId( _customerId )
                                                 .FirstOrDefault();

            // This uses string inequality, which is case-sensitive. "Contoso.com" against
            // "contoso.com" fails here, while TryGetProject treats them as equal.
            if ( project != null && _config.ImportDomain != project.Domain )
            {
                SetNotification( NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ConfigurationCreationError" ),
                                 NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_PlatformsDoNotMatch_Details_Api", project.Domain, _config.ImportDomain ) );
                return false;
            }

            return true;
        }

        private bool IsConfigLoadedSuccessfully()
        {
            try
            {
                _config = new Configuration();
                _config.Load( _uploadedFilePath, false, false );

                return true;
            }
            catch ( Exception ex )
            {
                var message = NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_FailedToLoadConfig" );

                // A PlatformNotSupportedException with a non-empty NotificationKey supplies the
                // detail message; any other exception gets the generic failed-to-load detail.
                var platformException = ex as mireza.Migration.Core.PlatformNotSupportedException;
                if ( platformException != null && !string.IsNullOrEmpty( platformException.NotificationKey ) )
                    message = NotificationMessage.Create( platformException.NotificationKey );

                SetNotification( NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ConfigurationCreationError" ), message );
                _logger.Error( ex, "Failed to load json configuration file. Path: {0}", _uploadedFilePath );
                return false;
            }
        }

        /// <summary>
        /// Decodes base64 text into a file model named targetFileName. Only FormatException is
        /// handled; other exceptions from the decode propagate.
        /// </summary>
        private bool TryLoadSensitiveData( string src, string targetFileName, out ConfigurationFile destination )
        {
            destination = null;

            try
            {
                destination = new ConfigurationFile
                {
                    Name = targetFileName,
                    Data = Convert.FromBase64String( src )
                };

                return true;
            }
            catch ( FormatException ex )
            {
                // The notification key embeds the file name: with targetFileName "GoogleKey" it
                // becomes
                // ConfigurationCreatorHelper_Notification_Message_FailedToLoadGoogleKey_Base64StringCorrupted.
                SetNotification( NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_FailedToLoad" + targetFileName + "_Base64StringCorrupted" ),
                                 NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_FailedToLoad" + targetFileName + "_Base64StringCorrupted" ) );

                _logger.Error( ex, "Failed to load json configuration file. Path: {0}, Sensitive data: {1}, Error code: {2}",
                               _uploadedFilePath, targetFileName, 0 );

                return false;
            }
        }

        private bool TryGetProject( out ProjectEntry project )
        {
            // Loads every project and keeps those whose domain matches the import domain, ignoring
            // case.
            List<ProjectEntry> projects = _dataAccessDependencies.ProjectRepository.GetAll()
                                                                 .Where( p => IfProjectDomainMatchesConfigImportDomain( p.Domain ) )
                                                                 .ToList();

            // Of the domain matches, the first one owned by this helper's customer is used.
            project = projects.FirstOrDefault( p => CheckIfProjectBelongsToCurentUserCustomer( p.CustomerId ) );
            if ( project == null )
            {
                // With no owned match, an empty import domain is reported rather than used to
                // create a project.
                if ( string.IsNullOrEmpty( _config.ImportDomain ) )
                {
                    SetNotification( NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ConfigurationCreationError" ),
                                     NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ImportDomainRequired" ) );
                    return false;
                }

                // Reaching this point with matches means all of them belong to other customers.
                if ( projects.Count > 0 )
                {
                    SetNotification( NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ConfigurationCreationError" ),
                                     NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_DomainUsedByAnotherCustomer" ) );
                    _logger.Error( "_config.ImportDomain is {0} but ", _config.ImportDomain );
                    return false;
                }

                // With no match at all, a new project is created for the import domain and the
                // current user. CreatedOn uses local time here, unlike the UTC timestamps in the
                // hosted-platform helper.
                project = new ProjectEntry
                          {
                              Id = Guid.NewGuid(),
                              CustomerId = _customerId,
                              Domain = _config.ImportDomain,
                              CreatedBy = _configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId,
                              CreatedOn = DateTime.Now,
                          };

                _dataAccessDependencies.ProjectRepository.Insert( project );
            }

            return true;
        }

        private bool DoesConfigurationWithDefinedNameExistInProject( Guid projectId, string configName )
        {
            var configurations = _dataAccessDependencies.ConfigurationRepository.GetConfigurationsByProjectId( projectId );
            // The comparison ignores case, so "Mail Batch" and "mail batch" count as the same
            // name.
            return configurations.Any( c => string.Compare( c.Name, configName, StringComparison.OrdinalIgnoreCase ) == 0 );
        }

        private bool CheckIfProjectBelongsToCurentUserCustomer( Guid customerId )
        {
            return customerId == _customerId;
        }

        private bool IfProjectDomainMatchesConfigImportDomain( string domain )
        {
            return string.Compare( _config.ImportDomain, domain, StringComparison.OrdinalIgnoreCase ) == 0;
        }

        /// <summary>
        /// Points the loaded configuration at this environment. The project domain goes into three
        /// domain fields, file paths are cleared, the application's connection string and provider
        /// replace the file's, and partial-migration entries and deprovisioning and MaaS settings
        /// are reset.
        /// </summary>
        private void SetExchangeFields( string domain, int destinationPlatform )
        {
            _config.GMailDomain = domain;
            _config.ExchangeWsDomainName = domain;
            _config.DropboxDomain = domain;

            _config.ExportGoogleCertificatePath = string.Empty;
            _config.ImportGoogleCertificatePath = string.Empty;

            _config.ExportGoogleJsonPath = string.Empty;
            _config.ImportGoogleJsonPath = string.Empty;

            _config.DomainReplacementsFile = string.Empty;
            _config.CustomImagePath = string.Empty;
            _config.SqlConnectionString = _dependencies.ConnectionFactory.ConnectionString;
            _config.DatabaseProvider = _dependencies.ConnectionFactory.DatabaseProvider;
            _config.UseHybridDb = true;
            _config.MultiServerMigration = true;

            _config.Deprovisioning = new Deprovisioning();
            _config.MaasSettings = new MaasSettings();

            _config.PartialMigration.Clear();

            // Only a positive value remaps the import platform; the upload flow passes 0.
            if ( destinationPlatform > 0 )
            {
                _config.MigrationPlatformImport = PlatformsConverter.MapMigrationPlatformImportByDestinationPlatform( ( DestinationPlatform ) destinationPlatform );
            }
        }

        /// <summary>
        /// Each file model that is present gets a fixed relative path; fields for absent files keep
        /// the empty value set by SetExchangeFields.
        /// </summary>
        private void SetGoogleFilesLocations()
        {
            if ( _configJsonFileModel != null )
            {
                _config.ImportGoogleJsonPath = @"PowerBy\GoogleKey.json";
            }

            if ( _configCertificateFileModel != null )
            {
                _config.ImportGoogleCertificatePath = @"PowerBy\GoogleKey.p12";
            }

            if ( _exportPrivateKeyFileModel != null )
            {
                _config.ExportGoogleCertificatePath = @"PowerBy\MailboxImport_PrivateKey_SourceEnvironment.key";
            }

            if ( _importPrivateKeyFileModel != null )
            {
                _config.ExportGoogleJsonPath = @"PowerBy\MailboxImport_PrivateKey_TargetEnvironment.key";
            }
            if ( _exportPfxCertificateFileModel != null )
            {
                _config.MicrosoftGraphPfxCertificatePathExport = @"PowerBy\GraphExport.pfx";
            }
            if ( _importPfxCertificateFileModel != null )
            {
                _config.MicrosoftGraphPfxCertificatePath = @"PowerBy\GraphImport.pfx";
            }
        }

        private ConfigurationEntry GetConfigurationObject( ProjectEntry project )
        {
            // The same new Guid becomes the entry Id and is also passed into serialization.
            var configurationId = Guid.NewGuid();

            // The name is copied into _config first, so the serialized configuration carries the
            // same name as the entry.
            _config.ConfigurationName = _data.ConfigurationName;

            var configuration = new ConfigurationEntry
                                {
                                    Configuration = ConfigurationUtils.SerializeConfiguration( _config, configurationId ),
                                    Id = configurationId,
                                    Description = string.Empty,
                                    Name = _data.ConfigurationName,
                                    ProjectId = project.Id,
                                    MigrationItemsBatchType = MigrationItemsBatchType.Default,
                                };

            return configuration;
        }

        /// <summary>
        /// Stores each present file under the new configuration id; null models are skipped by
        /// InsertFileToDatabase.
        /// </summary>
        private void InsertFilesToDatabase( ConfigurationEntry configuration )
        {
            InsertFileToDatabase( _configJsonFileModel, configuration );
            InsertFileToDatabase( _configCertificateFileModel, configuration );
            InsertFileToDatabase( _exportPrivateKeyFileModel, configuration );
            InsertFileToDatabase( _importPrivateKeyFileModel, configuration );
            InsertFileToDatabase( _exportPfxCertificateFileModel, configuration );
            InsertFileToDatabase( _importPfxCertificateFileModel, configuration );
            InsertFileToDatabase( _gmailWifToken, configuration );
            InsertFileToDatabase( _gmailExportWifToken, configuration );
        }

        private void InsertFileToDatabase( ConfigurationFile file, ConfigurationEntry configuration )
        {
            if ( file != null )
            {
                file.ConfigurationId = configuration.Id;
                _dataAccessDependencies.ConfigurationFileRepository.Insert( file, _dependencies.UserContext.UserId );
            }
        }

        private void SetLicenseKeyIfExists( ProjectEntry project )
        {
            // A license already on the project wins; the file's key is applied only when the
            // project has no license info or an empty key.
            var licenseInfo = _dependencies.LicenseManager.GetLicenseInfo( project.Id ).Value;
            if ( licenseInfo == null || string.IsNullOrEmpty( licenseInfo.Key ) )
            {
                if ( !string.IsNullOrEmpty( _config.LicenseKey ) )
                {
                    _dependencies.LicenseManager.UpdateLicense( project.Id, _config.LicenseKey );
                }
            }
        }

        private bool InsertMigrationItems( List<MigrationItem> migrationItems, ConfigurationEntry configuration )
        {
            // An empty list returns true without touching the repository.
            if ( migrationItems.Count > 0 )
            {
                try
                {
                    _dataAccessDependencies.MigrationItemRepository.SetMigrationItemsForConfiguration(
                                                                                                      configuration.Id,
                                                                                                      _configControllerDependencies.CommonDependencies.UserInfoProvider.CurrentUser.UserId,
                                                                                                      migrationItems,
                                                                                                      true,
                                                                                                      true,
                                                                                                      true );
                }
                catch ( Exception ex )
                {
                    // Unlike other unexpected errors in this class, failures here are turned into
                    // a notification and a false result instead of being rethrown.
                    _logger.Error( ex, "Failed to store migration items for new configuration." );
                    SetNotification( NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_ConfigurationCreationError" ),
                                     NotificationMessage.Create( "ConfigurationCreatorHelper_Notification_Message_FailedToStoreMigrationItems" ) );
                    return false;
                }
            }

            return true;
        }
    }
}
