/*
 * Restores backed-up mail from cloud storage into the user's mailbox. Process first rewrites the
 * configured mail label in place so it sits under a restore label. It then pages through backup
 * item listings from the items provider. Each item's metadata is loaded from storage, given a new
 * deterministic id, and has its labels turned into flags before a per-item exporter saves it. The
 * _exportedIds set lives for one Process call and skips items already seen. A stop request aborts
 * the whole run, while other per-item failures are logged and recorded and the loop moves on.
 */
using AutoMapper;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using mireza.Migration.Google.RestoreBackup.Interfaces;
using mireza.Migration.Google.RestoreBackup.Models;
using mireza.Migration.Google.RestoreBackup.Utils;
using NLog;
using System;
using System.Linq;
using System.Reflection;

namespace mireza.Migration.Google.RestoreBackup.Services
{
    /// <summary>
    /// Exports backup from cloud storage into GSuite mail account.
    /// </summary>
    public class BackupRestoreMailsExporter : CloudStorageExporter, IBackupRestoreMailsExporter
    {
        private static readonly NLog.Logger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        private readonly IImportMonitor _importMonitor;
        private readonly IBackupItemsProvider _backupItemsProvider;
        private readonly ICloudStorageItemExporterFactory _cloudStorageItemExporterFactory;
        /// <summary>
        /// Built from the export name and export domain, and sent as UserId in every listing
        /// request, while the request's Domain comes from ImportDomain.
        /// </summary>
        private readonly string _currentUserId;
        /// <summary>
        /// Holds one map from storage metadata to InternalMailMessage, used to copy metadata onto
        /// the concrete mail type.
        /// </summary>
        private readonly IMapper _mapper;

        public BackupRestoreMailsExporter(ICloudStorageItemExporterFactory cloudStorageItemExporterFactory,
                                          Configuration configuration,
                                          UserConfiguration userConfiguration,
                                          IUserStatistics userStatistics,
                                          ICloudStorageService storageService,
                                          IImportMonitor importMonitor,
                                          IBackupItemsProvider backupItemsProvider) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Mail)
        {
            _cloudStorageItemExporterFactory = cloudStorageItemExporterFactory ?? throw new ArgumentNullException(nameof(cloudStorageItemExporterFactory));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _backupItemsProvider = backupItemsProvider ?? throw new ArgumentNullException(nameof(backupItemsProvider));

            var mapperConfig = new MapperConfiguration(cfg => { cfg.CreateMap<CloudStorageMailMetadata, InternalMailMessage>(); });
            _mapper = mapperConfig.CreateMapper();

            _currentUserId = EmailAddressUtil.GetEmail(_userConfiguration.ExportName, _configuration.ExportDomain);
        }

        public void Process()
        {
            _userStatistics.UpdateStatus(nameof(BackupRestoreMailsExporter), MigrationState.InProgress);
            // A fresh set per run means duplicates are detected only within this run; the finally
            // block clears it again.
            _exportedIds = new HybridSet<string>(true);

            try
            {
                // The label is written into the shared configuration before any mail is saved,
                // because each mail later receives that configuration through SetConfiguration.
                ProcessRestoreIdAndRestoreName();
                ProcessMessages();
            }
            catch (Exception ex)
            {
                // A stop throws CoreExportException from ProcessBackupMailAsync before its try
                // block, so it arrives here; with Stop set it is rethrown without an error log.
                if (!Controller.Stop)
                {
                    logger.Error(ex, $"Error inserting backup mail messages. ");
                }

                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }

        /// <summary>
        /// Builds the restore label and writes it back into GoogleMailLabel, so every later mail is
        /// filed under it. Example: identifier "R1", source user "bob", existing label "Old" gives
        /// "MelveVia Restorations\R1_bob\Old".
        /// </summary>
        private void ProcessRestoreIdAndRestoreName()
        {
            var restoreLabel = "MelveVia Restorations";

            // With no identifier, SourceUserName is ignored: label "Old" gives root plus "\Old",
            // and with both empty the label is just the root.
            if (!string.IsNullOrEmpty(_configuration.BackupRestoreSettings.RestoreIdentifier))
            {
                var restoreName = _configuration.BackupRestoreSettings.RestoreIdentifier;

                if (!string.IsNullOrEmpty(_configuration.BackupRestoreSettings.SourceUserName))
                {
                    restoreName += "_" + _configuration.BackupRestoreSettings.SourceUserName;
                }

                restoreLabel += "\\" + restoreName;
            }

            if (!string.IsNullOrEmpty(_configuration.Deprovisioning.GoogleMailLabel))
            {
                restoreLabel += "\\" + _configuration.Deprovisioning.GoogleMailLabel;
            }

            _configuration.Deprovisioning.GoogleMailLabel = restoreLabel;
            logger.Trace("Restore GMAIL Label", restoreLabel);
        }

        private void ProcessMessages()
        {
            // BucketName is filled only on the Google Cloud Storage platform and is empty for any
            // other platform.
            BackupItemsRequest request = new BackupItemsRequest
            {
                Domain = _configuration.ImportDomain,
                BucketName = _configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage ? _configuration.GoogleCloudStorageBucketNameExport : string.Empty,
                UserId = _currentUserId,
                RestoreId = _configuration.BackupRestoreSettings.MailsRestoreId
            };

            string nextPageToken;

            do
            {
                // GetAwaiter().GetResult() blocks on each page and surfaces the provider's
                // exception unwrapped rather than as an AggregateException.
                BackupItemsResponse<BackupMailItem> response = _backupItemsProvider.GetAsync<BackupMailItem>(request, _configuration.BackupRestoreSettings.MailsEndpoint).GetAwaiter().GetResult();
                // A null response or an empty page skips processing; a null response also yields a
                // null token, which ends the loop.
                if (response?.Result?.Items?.Any() ?? false)
                {
                    foreach (var t in response.Result.Items)
                    {
                        ProcessBackupMailAsync(t);
                    }

                    // Stored ids are handed to the import monitor once per non-empty page, after
                    // all of that page's mails.
                    _importMonitor.ProcessStoredIds(_userStatistics, MessageType.Mail, null);
                }

                nextPageToken = response?.Result?.NextPageToken;
                request.NextPageToken = nextPageToken;
            } while (!string.IsNullOrEmpty(nextPageToken));
        }

        /// <summary>
        /// Runs synchronously despite its name, one item at a time.
        /// </summary>
        private void ProcessBackupMailAsync(BackupMailItem item)
        {
            if (Controller.Stop)
            {
                throw new CoreExportException("Stop message received");
            }

            try
            {
                // Add returns false for an id already seen in this run, so an item repeated across
                // pages is saved once.
                if (!_exportedIds.Add(item.MailItemId))
                    return;

                CloudStorageMailMetadata metadata = GetObjectFromMetadata<CloudStorageMailMetadata>(item.MetadataReference);
                if (metadata == null)
                {
                    logger.Warn($"Message with reference id '{item.MetadataReference}' was not found.");
                    return;
                }

                // replace message id with new message id
                metadata.Id = BuildIdForRestoredMail(metadata.MessageId);

                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, logger, metadata.Id);

                // An unset date is replaced with the epoch before the mail is mapped.
                if (metadata.InternalDate == DateTime.MinValue)
                    metadata.InternalDate = DateTimeUtility.EpochTime;

                // Each mail gets its own exporter, which is disposed when the mail is saved or
                // when saving fails.
                using (var exporter = _cloudStorageItemExporterFactory.BuildCloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics,  metadata.Id, MessageType.Mail))
                {
                    var mail = _mapper.Map(metadata, typeof(CloudStorageMailMetadata), MailMessageFactory.GetConcreteType()) as IInternalMailMessage;
                    // This must run before saving: it sets the read, draft, flag and folder flags
                    // and strips those special labels from the mail's label list.
                    GmailLabelUtil.ProcessLabels(item.Labels, ref mail);

                    mail.SetConfiguration(_configuration);

                    exporter.SaveMail(true,
                                      _storageService,
                                      item.BlobReference,
                                      mail,
                                      _storageService.CloudStorageDomain,
                                      _importMonitor,
                                      CloudStorageMailExporter.SetMessageContent);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Error saving mail message");

                // The error is recorded and the page loop continues with the next item.
                ItemResult.SaveMessageError(_configuration,
                                            _userStatistics,
                                            _importUserId,
                                            null, // Do not save, as we are restoring backup on the same mail box
                                            ex);
            }
        }

        private string BuildIdForRestoredMail(string messageId)
        {
            // For example, message "m1", restore id "5" and user "u" hash "m1_5_u", so the same
            // message restored again under the same restore id and user keeps the same id.
            return StringUtil.SHA1($"{messageId}_{_configuration.BackupRestoreSettings.MailsRestoreId}_{_userStatistics.UserId}");
        }
    }
}
