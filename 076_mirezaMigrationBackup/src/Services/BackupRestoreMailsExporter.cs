/*
 * Restores backed-up mail for one user by paging through backup mail items from a remote endpoint
 * and handing each one to a cloud storage item exporter. Process may first load the IDs of mails
 * that failed earlier, then rewrites the mail label prefix in the shared configuration, then pages
 * through the items. For a BackupRestore migration only mails whose IDs are in that failed list
 * are exported; otherwise every item is. Each mail's metadata is read, given a new
 * restore-specific ID, mapped to an internal message with its labels applied, and saved. A failure
 * is recorded per mail, but a stop request aborts the whole run.
 */
using AutoMapper;
using mireza.Common;
using mireza.Migration.Backup.Interfaces;
using mireza.Migration.Backup.Models;
using mireza.Migration.Backup.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Backup.Services
{
    public sealed class BackupRestoreMailsExporter : CloudStorageExporter, IBackupRestoreMailsExporter
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("BackupRestoreMailsExporter");
        private readonly IImportMonitor _importMonitor;
        private readonly IBackupItemsProvider _backupItemsProvider;
        private readonly ICloudStorageItemExporterFactory _cloudStorageMailExporterFactory;
        private readonly IFailedItemManager _failedItemManager;
        private readonly IMapper _mapper;
        /// <summary>
        /// Built from the export name and export domain, and sent as the user ID of every backup
        /// items request.
        /// </summary>
        private readonly string _exportUserEmail;
        /// <summary>
        /// True only for a BackupRestore migration; then only mails listed among earlier failed
        /// items are exported.
        /// </summary>
        private readonly bool _filterMailsInFailedItems;
        /// <summary>
        /// Holds backup mail IDs taken from earlier failed items. Process fills it only in
        /// filtering mode, and each item is checked against it with a linear List.Contains.
        /// </summary>
        private List<string> _retryMailsIds = new List<string>();

        /// <summary>
        /// Null checks cover the factory, monitor, items provider and failed item manager; the
        /// remaining arguments go to the base class.
        /// </summary>
        public BackupRestoreMailsExporter(
            ICloudStorageItemExporterFactory cloudStorageItemExporterFactory,
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            ICloudStorageService storageService,
            IImportMonitor importMonitor,
            IBackupItemsProvider backupItemsProvider,
            IFailedItemManager failedItemManager) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Mail)
        {
            _ = _cloudStorageMailExporterFactory = cloudStorageItemExporterFactory ?? throw new ArgumentNullException(nameof(cloudStorageItemExporterFactory));
            _ = _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _ = _backupItemsProvider = backupItemsProvider ?? throw new ArgumentNullException(nameof(backupItemsProvider));
            _ = _failedItemManager = failedItemManager ?? throw new ArgumentNullException(nameof(failedItemManager));

            // Only the CloudStorageMailMetadata to InternalMailMessage map is configured;
            // ExportMail relies on it.
            MapperConfiguration mapperConfiguration = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<CloudStorageMailMetadata, InternalMailMessage>();
            });

            _mapper = mapperConfiguration.CreateMapper();
            _exportUserEmail = EmailAddressUtil.GetEmail(_userConfiguration.ExportName, _configuration.ExportDomain);
            _filterMailsInFailedItems = _configuration.MigrationType == MigrationType.BackupRestore;
        }

        public void Process()
        {
            _userStatistics.UpdateStatus("Metadata Export", MigrationState.InProgress);
            // A fresh case-insensitive set per run records mail item IDs already exported, so
            // repeats across pages are skipped; finally clears it.
            _exportedIds = new HybridSet<string>(caseInsensitive: true);

            try
            {
                if (_filterMailsInFailedItems)
                {
                    _logger.Trace("Going to retrieve failed emails ids for user \"{UserStatatisticsUserId}\" with export name \"{UserStatatisticsUserExportName}\"", _userStatistics.UserId, _userStatistics.UserExportName);
                    // Each failed item's source ID dictionary is read for its backup mail ID;
                    // items without one give null and are dropped.
                    _retryMailsIds = _failedItemManager.GetFailedItems(_configuration, _userStatistics.UserId, MessageType.Mail, _userStatistics.UserExportName)
                        .Select(x => { BackupFailedItemHelper.GetMailId(x.SourceIds, out string mailId); return mailId; })
                        .Where(x => !string.IsNullOrEmpty(x))
                        .ToList();
                    _logger.Trace("Number of mails found {AnyCount}", _retryMailsIds.Count);
                }

                // FixFolders must run first, because it sets the label prefix in the configuration
                // that is later handed to each message.
                FixFolders();
                ProcessAll();
            }
            catch (Exception ex)
            {
                // The error is logged only when no stop was requested, and it is rethrown either
                // way.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Error processing emails.");
                }
                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }

        /// <summary>
        /// Builds a folder prefix and writes it back into Deprovisioning.GoogleMailLabel, keeping
        /// the old label as the last segment. Example: restore ID R1, source user bob and label L
        /// give "?folder=//R1_bob/L". With none of them set, the result is "?folder=/".
        /// </summary>
        private void FixFolders()
        {
            string folderPrefix = "?folder=/";

            if (!string.IsNullOrEmpty(_configuration.BackupRestoreSettings.RestoreIdentifier))
            {
                string userData = _configuration.BackupRestoreSettings.RestoreIdentifier;

                // The source user name is added only together with a restore identifier.
                if (!string.IsNullOrEmpty(_configuration.BackupRestoreSettings.SourceUserName))
                {
                    userData += "_" + _configuration.BackupRestoreSettings.SourceUserName;
                }
                
                folderPrefix += "/" + userData;
            }

            if (!string.IsNullOrEmpty(_configuration.Deprovisioning.GoogleMailLabel))
            {
                folderPrefix += "/" + _configuration.Deprovisioning.GoogleMailLabel;
            }

            _configuration.Deprovisioning.GoogleMailLabel = folderPrefix;
            _logger.Trace("Using prefix \"{FolderPrefix}\"to create all folders.", folderPrefix);
        }

        /// <summary>
        /// Pages through backup mail items until a response has no next page token. A null response
        /// or null result ends the loop after that pass.
        /// </summary>
        private void ProcessAll()
        {
            var request = new BackupItemsRequest()
            {
                Domain = _configuration.ImportDomain,
                BucketName = _configuration.GetBackupCloudStorageExportBucketName(),
                UserId = _exportUserEmail,
                RestoreId = _configuration.BackupRestoreSettings.MailsRestoreId
            };

            string nextPageToken;

            do
            {
                // Each page fetch blocks on the async provider call.
                var response = TaskHelper.ExecuteSyncTask(() => _backupItemsProvider.GetAsync<BackupMailItem>(request, _configuration.BackupRestoreSettings.MailsEndpoint));

                // An empty page exports nothing and skips ProcessStoredIds, but its token still
                // advances the loop.
                if (response?.Result?.Items?.Any() == true)
                {
                    if (_filterMailsInFailedItems)
                    {
                        foreach (var item in response.Result.Items.Where(x => _retryMailsIds.Contains(x.Id)))
                        {
                            ExportMail(item);
                        }
                    }
                    else
                    {
                        foreach (var item in response.Result.Items)
                        {
                            ExportMail(item);
                        }
                    }

                    // Stored IDs go to the import monitor once per non-empty page, after all of
                    // that page's mails.
                    _importMonitor.ProcessStoredIds(_userStatistics, MessageType.Mail, null);
                }

                nextPageToken = response?.Result?.NextPageToken;
                request.NextPageToken = nextPageToken;
            } while (!string.IsNullOrEmpty(nextPageToken));
        }

        private void ExportMail(BackupMailItem item)
        {
            // Checked for each item. The exception is thrown outside the try, so a stop aborts the
            // run instead of being saved as a mail error.
            if (Controller.Stop)
            {
                throw new CoreExportException("Stop execution requested");
            }

            // Built before the try so a failure in any later step can be saved against this item
            // ID.
            var failedItemRetry = _failedItemManager.CreateFailedItemRetry(_configuration,
               _importUserId,
               item.Id,
               MessageType.Mail,
               BackupFailedItemHelper.CreateMailDictionary(item.Id),
               _exportUserId);

            try
            {
                // The duplicate key is MailItemId, while filtering and the retry record use Id.
                if (!_exportedIds.Add(item.MailItemId))
                {
                    // already exported.
                    return;
                }

                CloudStorageMailMetadata mailMetadata = GetObjectFromMetadata<CloudStorageMailMetadata>(item.MetadataReference);

                // Missing metadata is only logged: no error record is saved, and the ID stays
                // marked as exported.
                if (mailMetadata is null)
                {
                    _logger.Warn("Failed to get message metadata with ID = {metadataReference}", item.MetadataReference);
                    return;
                }

                // Replaces the ID with a hash scoped to this restore and user; see
                // GetMailRestoredId.
                mailMetadata.Id = GetMailRestoredId(mailMetadata.MessageId);

                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, mailMetadata.Id);

                // An unset date becomes the epoch value from DateTimeUtility.
                if (mailMetadata.InternalDate == DateTime.MinValue)
                {
                    mailMetadata.InternalDate = DateTimeUtility.EpochTime;
                }

                using (ICloudStorageItemExporter mailExporter = _cloudStorageMailExporterFactory.BuildCloudStorageItemExporter(
                    _configuration, _userConfiguration, _userStatistics, mailMetadata.Id, MessageType.Mail))
                {
                    // Maps to the concrete mail type from MailMessageFactory, then attaches the
                    // retry record, labels and configuration before saving.
                    var mailMessage = _mapper.Map(mailMetadata, typeof(CloudStorageMailMetadata), MailMessageFactory.GetConcreteType()) as IInternalMailMessage;
                    mailMessage.FailedItemRetry = failedItemRetry;

                    GmailLabelUtil.ProcessLabels(item.Labels, ref mailMessage);

                    mailMessage.SetConfiguration(_configuration);

                    mailExporter.SaveMail(true,
                        _storageService,
                        item.BlobReference,
                        mailMessage,
                        _storageService.CloudStorageDomain,
                        _importMonitor,
                        CloudStorageMailExporter.SetMessageContent);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to export mail.");
                // Any failure is stored as a message error with the retry record, and the page
                // continues with the next mail.
                ItemResult.SaveMessageError(_configuration, _userStatistics, _importUserId, null, ex, failedItemRetry);
            }
        }

        /// <summary>
        /// SHA1 of the message ID, mail restore ID and user ID joined by underscores, for example
        /// over "m1_r2_u3". The same message gets a different ID in another restore or for another
        /// user, and the same ID when the same restore is repeated.
        /// </summary>
        private string GetMailRestoredId(string originalId)
        {
            return StringUtil.SHA1(originalId + "_" + _configuration.BackupRestoreSettings.MailsRestoreId + "_" + _userStatistics.UserId);
        }
    }
}
