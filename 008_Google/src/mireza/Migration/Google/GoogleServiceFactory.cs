/*
 * Creates Google API client services for a user address and direction and caches them per factory
 * instance, so repeated requests for the same user reuse one client. Each accessor builds a
 * lowercased key from a service prefix, the address and the Export or Import credential type.
 * Under one static lock it checks the dictionary and, only on a miss, has GoogleServices build the
 * service with the matching service-account email and certificate path. It then reads the entry
 * back outside the lock and casts it to its return type. Dispose empties the cache, and later
 * calls rebuild on demand.
 */
namespace mireza.Migration.Google
{
    using mireza.Migration.Core;
    using global::Google.Apis.Admin.Directory.directory_v1;
    using global::Google.Apis.Calendar.v3;
    using global::Google.Apis.Drive.v2;
    using global::Google.Apis.Gmail.v1;
    using global::Google.Apis.Licensing.v1;
    using global::Google.Apis.Requests;
    using global::Google.Apis.Services;
    using global::Google.Apis.Storage.v1;
    using global::Google.Apis.Tasks.v1;
    using global::Google.Apis.Vault.v1;
    using global::Google.Cloud.Storage.V1;
    using global::Google.GData.Contacts;
    using NLog;
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Factory of cached Google service instances.
    /// </summary>
    public class GoogleServiceFactory : IDisposable
    {
        private Configuration _settings;
        /// <summary>
        /// Keyed by lowercased service prefix, address and direction, plus the sharing-scope flag
        /// for GmailSettings. There is one cache per factory instance.
        /// </summary>
        private ConcurrentDictionary<string, BaseClientService> _cached = new ConcurrentDictionary<string, BaseClientService>();

        /// <summary>
        /// Keeps the configuration for its service-account emails and certificate paths, and passes
        /// it whole to every GoogleServices builder.
        /// </summary>
        public GoogleServiceFactory(Configuration configuration)
        {
            this._settings = configuration;
        }

        /// <summary>
        /// Static, so every factory instance runs its cache checks and service creation through
        /// this one lock, even though each has its own dictionary.
        /// </summary>
        private static object _threadLock = new object();
        private static Logger logger = LogManager.GetLogger("GoogleServiceFactory");

        public void Dispose()
        {
            if(this._cached != null)
            {
                this._cached.Clear();
            }
        }

        public DriveService Drive(string emailAddress, bool export)
        {
            string cacheKey = $"Drive-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            // The check and the creation both sit inside the lock, so two threads asking for the
            // same key build the service only once. As a result, callers for any other key wait
            // while a service is being built.
            lock (_threadLock)
            {
                // ContainsKey followed by TryAdd is atomic only because of the surrounding lock;
                // the ConcurrentDictionary alone would not prevent two builds.
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Drive service not cached, creating new instance: " + cacheKey);
                    // The export flag selects both credential values together, the export or the
                    // import service-account email and certificate path, so the two are never
                    // mixed.
                    this._cached.TryAdd(cacheKey, GoogleServices.GetDriveService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress));
                }
            }
            // The read and cast happen after the lock is released. The cast holds because only
            // this method stores entries under the Drive prefix.
            return (DriveService)this._cached[cacheKey];
        }

        public CalendarService Calendar(string emailAddress, bool export)
        {
            string cacheKey = $"Calendar-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Calendar service not cached, creating new instance: " + cacheKey);
                    this._cached.TryAdd(cacheKey, GoogleServices.GetCalendarService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress));
                }
            }
            // The cached object itself is returned, so every caller for the same key shares one
            // service instance and any state it holds.
            return (CalendarService)this._cached[cacheKey];
        }

        public TasksService Tasks(string emailAddress, bool export)
        {
            string cacheKey = $"Tasks-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Tasks service not cached, creating new instance: " + cacheKey);
                    this._cached.TryAdd(cacheKey, GoogleServices.GetTasksService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress));
                }
            }
            return (TasksService)this._cached[cacheKey];
        }

        public DirectoryService Directory(string emailAddress, bool export)
        {
            string cacheKey = $"Directory-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Directory service not cached, creating new instance: " + cacheKey);
                    this._cached.TryAdd(cacheKey, GoogleServices.GetDirectoryService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress));
                }
            }
            return (DirectoryService)this._cached[cacheKey];
        }

        public DirectoryService CalendarResource(string emailAddress, bool export)
        {
            // The CalendarResource prefix keeps this entry apart from Directory, even though both
            // are DirectoryService instances built by different GoogleServices methods.
            string cacheKey = $"CalendarResource-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("CalendarResource service not cached, creating new instance: " + cacheKey);
                    this._cached.TryAdd(cacheKey, GoogleServices.GetCalendarResourceService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress));
                }
            }
            return (DirectoryService)this._cached[cacheKey];
        }

        public GmailService Gmail(string emailAddress, bool export)
        {
            string cacheKey = $"Gmail-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Gmail service not cached, creating new instance: " + cacheKey);
                    // Only this accessor also passes the export flag on to its GoogleServices
                    // builder, rather than using it just to pick credentials.
                    this._cached.TryAdd(cacheKey, GoogleServices.GetGmailService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress, export));
                }
            }
            return (GmailService)this._cached[cacheKey];
        }

        public GmailService GmailSettings(string emailAddress, bool export, bool useGmailSettingsSharingScope = false)
        {
            string exportString = export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import;
            // The key is "gmail-settings-", the lowercased address, the direction type and "true"
            // or "false". It therefore never matches a plain Gmail key, and the two scope variants
            // are cached separately.
            string cacheKey = $"Gmail-settings-{emailAddress}-{exportString}-{useGmailSettingsSharingScope}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Gmail Settings service not cached, creating new instance: " + cacheKey);
                    // The sharing-scope flag is forwarded to GetGmailSettingsService; the export
                    // flag only chooses credentials here.
                    this._cached.TryAdd(cacheKey, GoogleServices.GetGmailSettingsService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress, useGmailSettingsSharingScope));
                }
            }
            return (GmailService)this._cached[cacheKey];
        }

        public StorageService GoogleStorage(string emailAddress, bool export)
        {
            string cacheKey = $"Storage-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Storage service not cached, creating new instance: " + cacheKey);
                    this._cached.TryAdd(cacheKey, GoogleServices.GetStorageService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress));
                }
            }
            return (StorageService)this._cached[cacheKey];
        }

        public VaultService Vault(string emailAddress, bool export)
        {
            string cacheKey = $"Vault-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Vault service not cached, creating new instance: " + cacheKey);
                    // If the builder throws, the exception leaves the lock and nothing is cached
                    // for the key, so the next call tries to build again.
                    this._cached.TryAdd(cacheKey, GoogleServices.GetVaultService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress));
                }
            }
            return (VaultService)this._cached[cacheKey];
        }
        public LicensingService Licensing(string emailAddress, bool export)
        {
            string cacheKey = $"Licensing-{emailAddress}-{(export ? GoogleDomainCredentialsType.Export : GoogleDomainCredentialsType.Import)}".ToLowerInvariant();

            lock (_threadLock)
            {
                if (!this._cached.ContainsKey(cacheKey))
                {
                    logger.Debug("Licensing service not cached, creating new instance: " + cacheKey);
                    // GoogleLicensingService calls this once from its constructor, on a factory it
                    // creates itself, so that factory's cache holds only this one entry.
                    this._cached.TryAdd(cacheKey, GoogleServices.GetLicensingService(
                        this._settings,
                        export ? this._settings.ExportGoogleServiceAccountEmail : this._settings.ImportGoogleServiceAccountEmail,
                        export ? this._settings.ExportGoogleCertificatePath : this._settings.ImportGoogleCertificatePath
                        , emailAddress));
                }
            }
            return (LicensingService)this._cached[cacheKey];
        }
    }
}
