/*
 * Hands out Google API client objects for Drive, Calendar, Tasks, Directory, Gmail, Storage,
 * Vault, Licensing, People, Forms and Chat. Each client is built on first request by the static
 * GoogleServices creators and kept in a per-instance dictionary, under a lower-cased string made
 * from the user email, the export/import direction and, for some services, a prefix or extra flag.
 * Every public method follows the same path: build the key, take the shared lock, create and add a
 * client only if the key is missing, then read the entry back and cast it to the requested type.
 * The service account email comes from the export or import settings, and GetPath picks the
 * matching key or certificate file from the migration platform and authentication method. Dispose
 * only empties the dictionary, so the factory stays usable afterwards and rebuilds clients on
 * demand.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.MaaS;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Calendar.v3;
using Google.Apis.Drive.v2;
using Google.Apis.Forms.v1;
using Google.Apis.Gmail.v1;
using Google.Apis.HangoutsChat.v1;
using Google.Apis.Licensing.v1;
using Google.Apis.PeopleService.v1;
using Google.Apis.Services;
using Google.Apis.Storage.v1;
using Google.Apis.Tasks.v1;
using Google.Apis.Vault.v1;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Exposes a simplified Google Api Service Factory
    /// </summary>
    public sealed class GoogleServiceFactory : IDisposable
    {
        /// <summary>
        /// Static logger shared by every factory; each client creation writes one Debug entry
        /// carrying its cache key.
        /// </summary>
        private static Logger logger = LogManager.GetLogger(nameof(GoogleServiceFactory));
        /// <summary>
        /// Static, so one lock is shared by every GoogleServiceFactory in the process: client
        /// creation in one factory waits for creation in any other, even though each factory keeps
        /// its own dictionary.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Cache Google Service Clients by service email and UserEmail
        /// </summary>
        private readonly ConcurrentDictionary<string, BaseClientService> serviceInstanceCache = new ConcurrentDictionary<string, BaseClientService>();
        /// <summary>
        /// Read on every call, both to choose the export or import service account email and,
        /// through GetPath, to choose the credential file path.
        /// </summary>
        private readonly Configuration configuration;

        /// <summary>
        /// Configuration
        /// </summary>
        public GoogleServiceFactory(Configuration configuration)
        {
            // No check is made here; a null configuration fails only when a client is first
            // requested and its settings are read.
            this.configuration = configuration;
        }

        /// <summary>
        /// cleanup
        /// </summary>
        public void Dispose()
        {
            // Removes the cached clients from the dictionary without calling anything on them; a
            // later request for any key builds a fresh client.
            this.serviceInstanceCache?.Clear();
        }

        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Drive.v2.DriveService" />.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <param name="adminPermission">additional Admin permissions for the
        ///  client for example can import files into non current users drive.</param>
        /// <returns></returns>
        public global::Google.Apis.Drive.v2.DriveService Drive(
            string emailAddress,
            bool export = false,
            AdminPermissionType adminPermission = AdminPermissionType.None)
        {
            // The key joins the email, the direction and the AdminPermissionType name, then
            // lower-cases the whole string, so emails differing only in case share one client.
            // Example: "Ann@Corp", export false and AdminPermissionType.None give
            // "ann@corp@import@none". The same user with another permission type gets a separate
            // DriveService.
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}@{adminPermission}".ToLowerInvariant();

            // The containment check and the add run under one lock, so two threads asking for the
            // same key cannot both build a client. The lock stays held while GoogleServices builds
            // the client, so any other creation waits until it finishes.
            lock (syncRoot)
            {
                // Only a missing key leads to creation. An existing entry is reused as it is, even
                // if configuration values have changed since it was built.
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating DriveService@{0}", cacheKey);
                    // Drive is the only creator here that receives the caller's adminPermission.
                    // If GetDriveService throws, nothing is added, and the exception leaves the
                    // method after the lock is released.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetDriveService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export,
                            adminPermission));
                }
            }

            // Read outside the lock; the entry was added just above or by an earlier call. The
            // cast expects the object stored under this key to be a DriveService.
            return (global::Google.Apis.Drive.v2.DriveService)this.serviceInstanceCache[cacheKey];
        }


        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Calendar.v3.CalendarService" />.
        /// <para>
        /// <c>Service Account requires DWD Setting:
        /// https://www.googleapis.com/auth/calendar</c>
        /// </para>
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public global::Google.Apis.Calendar.v3.CalendarService Calendar(
            string emailAddress,
            bool export)
        {
            // The key is the email plus the direction only, for example "ann@corp@export".
            // Calendar, Directory, CalendarResource, Gmail, Vault, Licensing, People and Forms all
            // use this same format with no service prefix.
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating CalendarService@{0}", cacheKey);
                    // No admin permission is passed for calendars; the calendar scope is chosen
                    // inside GetCalendarService.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetCalendarService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }

            // Returns whatever object is stored under this key, cast to CalendarService.
            return (global::Google.Apis.Calendar.v3.CalendarService)this.serviceInstanceCache[cacheKey];
        }


        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Tasks.v1.TasksService" />.
        /// <para>
        /// <c>Service Account requires DWD Setting:
        /// https://www.googleapis.com/auth/tasks</c>
        /// </para>
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public global::Google.Apis.Tasks.v1.TasksService Tasks(
            string emailAddress,
            bool export)
        {
            // The "tasks" prefix sits directly before the email with no separator, for example
            // "tasksann@corp@import".
            string cacheKey = $"tasks{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating TasksService@{0}", cacheKey);
                    // Uses the same export/import switch for the service account email, and the
                    // same GetPath credential file, as the other creators.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetTasksService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }
            // The cast assumes the object under the "tasks" key is a TasksService.
            return (global::Google.Apis.Tasks.v1.TasksService)this.serviceInstanceCache[cacheKey];
        }



        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Admin.Directory.directory_v1.DirectoryService" />.
        /// <para>
        /// <c>Service Account requires DWD Setting:
        /// https://www.googleapis.com/auth/admin.directory.user and https://www.googleapis.com/auth/admin.directory.group</c>
        /// </para>
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public global::Google.Apis.Admin.Directory.directory_v1.DirectoryService Directory(
            string emailAddress,
            bool export)
        {
            // Same email@direction key as Calendar, so it is lower-cased the same way.
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    // Logs the raw email next to the lower-cased key, so the original casing stays
                    // visible in the log.
                    logger.Debug("Creating DirectoryService@{0}:{1}", cacheKey, emailAddress);
                    // GetDirectoryService asks for full admin permission itself, so only the email
                    // and the direction come from the caller.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetDirectoryService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }
            // The object stored under this key is returned as a DirectoryService.
            return (global::Google.Apis.Admin.Directory.directory_v1.DirectoryService)this.serviceInstanceCache[cacheKey];
        }



        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Admin.Directory.directory_v1.DirectoryService" />.
        /// <para>
        /// <c>Service Account requires DWD Setting:
        /// https://www.googleapis.com/auth/admin.directory.resource.calendar</c>
        /// </para>
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public global::Google.Apis.Admin.Directory.directory_v1.DirectoryService CalendarResource(
            string emailAddress,
            bool export)
        {
            // Key built the same way as in Directory: the email and the direction, lower-cased.
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating CalendarResourceService@{0}", cacheKey);
                    // Builds a DirectoryService limited to the calendar resource scope, instead of
                    // the user and group scopes that Directory requests.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetCalendarResourceService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }
            // Cast to DirectoryService, the same client class that Directory returns.
            return (global::Google.Apis.Admin.Directory.directory_v1.DirectoryService)this.serviceInstanceCache[cacheKey];
        }

        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Gmail.v1.GmailService" />
        /// and impersonate the given user.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public GmailService Gmail(
            string emailAddress,
            bool export = false)
        {
            // export defaults to false, so a call with only an email gives an import-side client
            // keyed "...@import".
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating GmailService@{0}", cacheKey);
                    // The mail scopes are chosen inside GetGmailService from the configuration and
                    // the direction; they are not part of the key.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetGmailService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }
            // The cast expects a GmailService under this key.
            return (GmailService)this.serviceInstanceCache[cacheKey];
        }

        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Gmail.v1.GmailService" />
        /// and impersonate the given user.
        /// <para>
        /// <c>Service Account requires DWD Setting: 
        /// https://www.googleapis.com/auth/gmail.settings.basic (or GmailSettings.SharingScope if useGmailSettingsSharingScope)</c>
        /// </para>
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <param name="useGmailSettingsSharingScope">Use the GmailSettingsSharing Scope, which is applicable for Forwarding-Settings</param>
        /// <returns></returns>
        public GmailService GmailSettings(
            string emailAddress,
           bool export,
           bool useGmailSettingsSharingScope = false
            )
        {
            // The direction word is computed once and used in the key.
            string migrationType = export ? "export" : "import";

            // Adds the scope flag, so the basic-scope and sharing-scope clients for one user are
            // kept apart. bool.ToString gives "True" or "False", lower-cased here, as in
            // "ann@corp@export@true".
            string cacheKey = $"{emailAddress}@{migrationType}@{useGmailSettingsSharingScope}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating GmailServiceSettings@{0}", cacheKey);
                    // The flag is passed on, so GetGmailSettingsService requests either the
                    // settings sharing scope or the basic settings scope.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetGmailSettingsService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export,
                            useGmailSettingsSharingScope));
                }
            }
            // Both variants come back as GmailService; only the scope differs.
            return (GmailService)this.serviceInstanceCache[cacheKey];
        }

        /// <summary>
        /// Helper to create a Google <see cref="StorageService" />.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public StorageService Storage(
            string emailAddress,
            bool export)
        {
            // Uses the general export/import service account email, the same one the other
            // services use.
            string serviceAccount = export ? this.configuration.ExportGoogleServiceAccountEmail : this.configuration.ImportGoogleServiceAccountEmail;
            // Passes "Storage" as the key prefix and true for accessStorageAsUser.
            // GetStorageService uses that flag to pick the read/write storage scope and also hands
            // it to GetInitializer.
            return this.StorageService(serviceAccount, emailAddress, export, "Storage", true);
        }

        /// <summary>
        /// Helper to create a Google <see cref="StorageService" />.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public StorageService TakeoutStorage(
            string emailAddress,
            bool export)
        {
            // Takes the Cloud Storage service account settings for the direction instead of the
            // general Google ones.
            string serviceAccount = export ? this.configuration.GoogleCloudStorageServiceAccountEmailExport : this.configuration.GoogleCloudStorageServiceAccountEmailImport;
            // accessStorageAsUser keeps its default of false, so this client gets the
            // cloud-platform scope. The "TakeoutStorage" prefix keeps its cache entry apart from
            // Storage for the same email.
            return this.StorageService(serviceAccount, emailAddress, export, "TakeoutStorage");
        }

        /// <summary>
        /// Helper to create a Google <see cref="StorageService" />.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public StorageService GoogleCloudStorage(
            string emailAddress,
            bool export)
        {
            // Same account choice as TakeoutStorage.
            string serviceAccount = export ? this.configuration.GoogleCloudStorageServiceAccountEmailExport : this.configuration.GoogleCloudStorageServiceAccountEmailImport;
            // Only the "GoogleCloudStorage" prefix differs from TakeoutStorage, so the two methods
            // cache separate clients built from identical arguments.
            return this.StorageService(serviceAccount, emailAddress, export, "GoogleCloudStorage");
        }


        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Vault.v1.VaultService" />
        /// and impersonate the given user.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public VaultService Vault(
            string emailAddress,
            bool export)
        {
            // Key is the email and the direction, lower-cased.
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating VaultService@{0}", cacheKey);
                    // GetVaultService requests both the eDiscovery scope and the read-only
                    // eDiscovery scope.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetVaultService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }
            // Returned as a VaultService.
            return (VaultService)this.serviceInstanceCache[cacheKey];
        }

        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.Licensing.v1.LicensingService" />
        /// and impersonate the given user.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public LicensingService Licensing(
            string emailAddress,
            bool export)
        {
            // Same email@direction key format as above.
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating LicensingService@{0}", cacheKey);
                    // A single licensing scope is requested inside GetLicensingService.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetLicensingService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }
            // Returned as a LicensingService.
            return (LicensingService)this.serviceInstanceCache[cacheKey];
        }

        /// <summary>
        /// Helper to create a Google <see cref="PeopleServiceService" />
        /// and impersonate the given user.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public PeopleServiceService PeopleService(
            string emailAddress,
            bool export)
        {
            // Key is the email and the direction, lower-cased.
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating PeopleService@{0}", cacheKey);
                    // GetPeopleService asks for contacts, directory and user profile field scopes
                    // all at once.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetPeopleService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }
            // Returned as a PeopleServiceService.
            return (PeopleServiceService)this.serviceInstanceCache[cacheKey];
        }

        /// <summary>
        /// Helper to create a Google <see cref="FormsService" />
        /// and impersonate the given user.
        /// </summary>
        /// <param name="emailAddress">Specifies the client user email address to impersonate.</param>
        /// <param name="export">export</param>
        /// <returns></returns>
        public FormsService FormsService(
            string emailAddress,
            bool export)
        {
            // Key is the email and the direction, lower-cased.
            string cacheKey = $"{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();
            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating FormsService@{0}", cacheKey);
                    // GetFormsService combines Forms and Drive scopes in one client.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetFormsService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export));
                }
            }
            // Returned as a FormsService.
            return (FormsService)this.serviceInstanceCache[cacheKey];
        }


        /// <summary>
        /// common Google StorageService helper function which returns the correct stogare service
        /// as it takes into account special Account permissions
        /// </summary>
        private StorageService StorageService(
            string serviceAccountEmail,
            string emailAddress,
            bool export,
            string platform,
            bool accessStorageAsUser = false)
        {
            // Key is the platform prefix, the email and the direction, lower-cased: platform
            // "Storage", email "Svc@Proj" and export true give "storagesvc@proj@export".
            string cacheKey = $"{platform}{emailAddress}@{(export ? "export" : "import")}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    // The platform name is part of the message, for example "Creating
                    // StorageService@..." when the platform is "Storage".
                    logger.Debug("Creating {0}Service@{1}", platform, cacheKey);
                    // Unlike the other creators, the service account email comes from the caller,
                    // so Takeout and Cloud Storage can use their own accounts. GetPath still
                    // chooses the credential file from the configuration and the direction alone.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetStorageService(
                            this.configuration,
                            serviceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export,
                            accessStorageAsUser));
                }
            }
            // Storage, TakeoutStorage and GoogleCloudStorage all end here, each with its own
            // prefix in the key.
            return (StorageService)this.serviceInstanceCache[cacheKey];
        }

        /// <summary>
        /// Helper to create a Google <see cref="global::Google.Apis.HangoutsChat.v1.HangoutsChatService" />.
        /// <para>
        /// <c>Service Account requires DWD Setting:
        /// https://www.googleapis.com/auth/chat.spaces, https://www.googleapis.com/auth/chat.messages</c>
        /// </para>
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="export">export</param>
        /// <param name="isBot">create service using Bootcredential</param>
        /// <returns></returns>
        public HangoutsChatService HangoutsService(
            string emailAddress,
            bool export,
            bool isBot = false)
        {
            // The key carries the "hangouts" prefix and the isBot flag, so bot and non-bot clients
            // for one user are cached separately, for example "hangoutsann@corp@import@false".
            string cacheKey = $"hangouts{emailAddress}@{(export ? "export" : "import")}@{isBot}".ToLowerInvariant();

            lock (syncRoot)
            {
                if (!this.serviceInstanceCache.ContainsKey(cacheKey))
                {
                    logger.Debug("Creating HangoutsService@{0}", cacheKey);
                    // isBot only changes the scope list built in GetHangoutsService.
                    this.serviceInstanceCache.TryAdd(cacheKey,
                        GoogleServices.GetHangoutsService(
                            this.configuration,
                            export ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail,
                            GetPath(configuration, export),
                            emailAddress,
                            export, isBot));
                }
            }
            // Returned as a HangoutsChatService.
            return (HangoutsChatService)this.serviceInstanceCache[cacheKey];
        }


        /// <summary>
        /// Returns the current key path depending on the current user/operation:
        /// Export with Takout, Export from GCS(JSON) or Import to GCS JSON -> path to json key file
        /// GCS and 2LO (`Export from GCS(P12)` or Import to GCS(P12)) -> pk12 certificate
        /// Others -> JSON file
        /// </summary>
        private string GetPath(Configuration configuration, bool isExport)
        {
            // this is Takeout Export
            if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleTakeout && isExport)
            {
                // A Takeout export reads Cloud Storage credentials: a JSON key unless the Cloud
                // Storage export method is Google2Loauth, which uses the private key file. This
                // branch is tested first, so for a Takeout export every client from the factory
                // gets these paths, whatever GoogleExportAuthenticationMethod says.
                if (configuration.GoogleCloudStorageAuthenticationMethodExport != GoogleAuthenticationMethod.Google2Loauth)
                {
                    // Any Cloud Storage export method other than Google2Loauth counts as JSON
                    // here.
                    return this.configuration.GoogleCloudStorageJsonKeyPathExport;
                }
                else
                {
                    // Google2Loauth for a Takeout export uses the Cloud Storage export private key
                    // path.
                    return this.configuration.GoogleCloudStoragePrivateKeyPathExport;
                }
            }
            // This is an GCS Export via P12 or Import to GCS via P12
            else if ((configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage &&
                    configuration.GoogleCloudStorageAuthenticationMethodExport ==
                    GoogleAuthenticationMethod.Google2Loauth) && isExport ||
                    configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage &&
                    configuration.GoogleCloudStorageAuthenticationMethodImport ==
                    GoogleAuthenticationMethod.Google2Loauth && !isExport)
            {
                // Reached for a Cloud Storage export or import that uses Google2Loauth. Since &&
                // binds tighter than ||, each half of the condition carries its own direction
                // test, and this check only picks the matching side. Example:
                // MigrationPlatformImport GoogleCloudStorage, import method Google2Loauth and
                // isExport false give GoogleCloudStoragePrivateKeyPathImport.
                if (!isExport)
                {
                    // Import side of the Cloud Storage Google2Loauth case.
                    return this.configuration.GoogleCloudStoragePrivateKeyPathImport;
                }
                else
                {
                    // Export side of the Cloud Storage Google2Loauth case.
                    return this.configuration.GoogleCloudStoragePrivateKeyPathExport;
                }
            }
            // This is an GCS Export via JSON or Import to GCS via JSON
            else if ((configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage &&
                configuration.GoogleCloudStorageAuthenticationMethodExport ==
                GoogleAuthenticationMethod.GoogleServiceAccount) && isExport
              ||
              (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage &&
                configuration.GoogleCloudStorageAuthenticationMethodImport ==
                GoogleAuthenticationMethod.GoogleServiceAccount && !isExport))
            {
                // Same shape for the GoogleServiceAccount method, returning JSON key paths. A
                // Cloud Storage platform set to any other method skips both Cloud Storage branches
                // and falls through to the general settings below.
                if (!isExport)
                {
                    // Import side of the Cloud Storage JSON case.
                    return this.configuration.GoogleCloudStorageJsonKeyPathImport;
                }
                else
                {
                    // Export side of the Cloud Storage JSON case.
                    return this.configuration.GoogleCloudStorageJsonKeyPathExport;
                }
            }

            // default
            else if (configuration.GoogleExportAuthenticationMethod ==
                        GoogleAuthenticationMethod.Google2Loauth && isExport ||
                            this.configuration.GoogleImportAuthenticationMethod ==
                            GoogleAuthenticationMethod.Google2Loauth && !isExport)
            {
                // General case: when the authentication method for the requested direction is
                // Google2Loauth, the certificate path is returned. An import whose export platform
                // is Takeout also lands here or in the final branch, unless its import platform is
                // Cloud Storage.
                if (!isExport)
                {
                    // Import certificate path.
                    return configuration.ImportGoogleCertificatePath;
                }
                else {
                    // Export certificate path.
                    return configuration.ExportGoogleCertificatePath;
                }
            }
            // Google service account
            else
            {
                // Any other general method uses the JSON path for the requested direction.
                if (!isExport)
                {
                    // Import JSON path.
                    return configuration.ImportGoogleJsonPath;
                }
                else
                {
                    // Export JSON path.
                    return configuration.ExportGoogleJsonPath;
                }
            }
        }
    }
}
