/*
 * Serves the archive endpoints for a customer's migration configurations: downloading a stored
 * migration report as a PDF, deleting an archive, and renaming its label. Each action reads and
 * writes through the shared data-access repositories. Actions that change data first check that
 * the archive belongs to the configuration named in the request. They then publish a customer
 * notification built from that configuration's name. Failures are logged, recorded with the audit
 * manager and turned into a generic server-error result. SortArchives merges the stored archives
 * with a live entry for a migration still running, which it gets from the primary migration
 * service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.Http;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Localization;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Archive;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;
using WebApi.Hal;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class ArchiveController : BaseApiController
    {
        /// <summary>
        /// Shared by every instance; every failure path in the controller writes its exception here
        /// before auditing it.
        /// </summary>
        private static readonly Logger Logger6 = LogManager.GetLogger(nameof(ArchiveController));

        private readonly IDataAccessDependencies _dataAccessDependencies;

        /// <summary>
        /// Maps a column name such as "StartDate" or "SourceTable" to a function that reads the
        /// matching value from an ArchiveModel, so a column name can choose the key to order a list
        /// by.
        /// </summary>
        private readonly Dictionary<string, Func<ArchiveModel, object>> _archiveSorter;
        private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
        private readonly IServiceCaller _serviceCaller;
        private readonly IToolsService _toolsService;

        /// <summary>
        /// All four dependencies are checked for null before any is used, so a missing registration
        /// fails at construction rather than on the first request.
        /// </summary>
        public ArchiveController(
            ICommonWebDependencies dependencies,
            IDataAccessDependencies dataAccessDependencies,
            IGrpcClientsFactory grpcClientsFactory,
            IServiceCaller serviceCaller) : base(
            dependencies)
        {
            if (dependencies == null)
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }

            if (serviceCaller == null)
            {
                throw new ArgumentNullException(nameof(serviceCaller));
            }

            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }

            _dataAccessDependencies = dataAccessDependencies;

            // Both service clients are built once per controller instance from the factory and
            // reused by every action.
            _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
            _serviceCaller = serviceCaller;
            _toolsService = grpcClientsFactory.BuildToolsClientService();

            _archiveSorter = new Dictionary<string, Func<ArchiveModel, object>>
            {
                { "StartDate", archive => archive.StartDate },
                { "CompletedDate", archive => archive.CompletedDate },
                { "SourceTable", archive => archive.Source },
                { "DestinationTable", archive => archive.Destination },
                { "InProgress", archive => archive.InProgress }
            };
        }

        [System.Web.Http.HttpGet]
        [AuthorizeAction(AccessLevel.ProjectMember)]
        [Marker]
        [AuditAction("Audit_Download_Migration_Report_Action")]
        public Task<HttpResponseMessage> DownloadReport(
            [ConfigBinding(ColumnRole.NonEmptyGuid)] Guid cId,
            [ConfigBinding(ColumnRole.PositiveNumber)] int aId)
        {
            var response = new HttpResponseMessage();
            try
            {
                // The label only shapes the file name. It is read before the report so that a
                // failed archive lookup lands in the catch block and yields 500.
                var archiveInfo = _dataAccessDependencies.ArchiveStatisticMigrationRepository
                    .GetArchive(cId, aId).EditableLabel;
                var migrationResultEntry = _dataAccessDependencies.MigrationResultRepository
                    .Get(aId);

                if (migrationResultEntry != null)
                {
                    // The invariant culture keeps the date part of the file name the same whatever
                    // culture the server runs under.
                    var fileName = migrationResultEntry.Date.ToString(CultureInfo.InvariantCulture);

                    // An empty or null label is left out, so the name is just the date. A label
                    // "Q1" gives the date, a space, "Q1" and then ".pdf".
                    if (!string.IsNullOrEmpty(archiveInfo))
                    {
                        fileName += $" {archiveInfo}";
                    }

                    // The report's stream becomes the response body directly and is read when the
                    // response is sent.
                    response.Content = new StreamContent(migrationResultEntry.Results);
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");

                    response.Content.Headers.ContentDisposition =
                        new ContentDispositionHeaderValue("attachment")
                        {
                            FileName = $"{fileName}.pdf"
                        };

                    response.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    // Only the log receives the message; the client gets a bare 404 with no body.
                    var errorMessage = $"Migration report not found. Id: {aId}";
                    Logger6.Error(errorMessage);
                    response.StatusCode = HttpStatusCode.NotFound;
                }
            }
            catch (Exception exception)
            {
                Logger6.Error(exception);
                _dependencies.AuditManager.AuditError("Exception while downloading report", exception);
                response.StatusCode = HttpStatusCode.InternalServerError;
            }

            // The work above runs synchronously and is wrapped in a finished task to fit the
            // Task-returning signature.
            return Task.FromResult(response);
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.ProjectMember)]
        [AuditAction("Audit_Delete_Archive_Action")]
        public NotificationActionResult<bool> DeleteArchive(
            [FromBody] [ConfigBinding(ColumnRole.Required)] DeleteArchiveParameters parameters)
        {
            try
            {
                var archive = _dataAccessDependencies.ArchiveStatisticMigrationRepository.GetArchiveById(parameters.ArchiveId);
                // A missing archive and one that belongs to another configuration get the same
                // generic error, so the caller cannot tell the two apart.
                if (archive == null || archive.ConfigurationId != parameters.ConfigurationId)
                {
                    return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                // The repository delete and the report deletion run inside one ambient
                // transaction. If either throws, Complete is skipped and disposing the scope
                // leaves the transaction uncommitted.
                using (var ts = new TransactionScope())
                {
                    _dataAccessDependencies.ArchiveStatisticMigrationRepository
                        .DeleteArchive(parameters.ArchiveId);

                    _toolsService.DeleteMigrationReport(new DeleteMigrationReportRequest
                    {
                        ArchiveId = parameters.ArchiveId
                    });

                    ts.Complete();
                }

                // The configuration is read only after the transaction has completed, and its name
                // goes into the notification text.
                var configurationEntry =
                    _dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId);
                    
                var notificationMessage = NotificationMessage.Create(
                            "Notification_Delete_Archive_Message",
                            configurationEntry.Name);
                // The notification is published before the result is returned, and its outcome is
                // wrapped together with a success status and the value true.
                return new NotificationActionResult<bool>(PublishCustomerInfoNotification(
                            NotificationMessage.Create("Notification_Delete_Archive_Title", null),
                            notificationMessage),
                        Dependencies.LocalizationProvider)
                    { Status = new Status(true, null), Value = true };
            }
            catch (Exception exception)
            {
                Logger6.Error(exception);
                _dependencies.AuditManager.AuditError("Exception while deleting archive", exception);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.ProjectMember)]
        [AuditAction("Audit_Edit_Archive_Label_Action")]
        public NotificationActionResult<bool> EditLabel(
            [FromBody] [ConfigBinding(ColumnRole.Required)] EditArchiveLabelParameters parameters)
        {
            try
            {
                var configurationEntry =
                    _dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId);
                var archive = _dataAccessDependencies.ArchiveStatisticMigrationRepository.GetArchiveById(parameters.ArchiveId);
                // Uses the same ownership rule as DeleteArchive: the archive must exist and carry
                // the configuration id from the request.
                if (archive == null || archive.ConfigurationId != parameters.ConfigurationId)
                {
                    return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
                }

                // The old label is captured before UpdateLabel overwrites it, because the
                // notification shows the old and new values side by side.
                var oldArchiveLabel = archive.EditableLabel;
                _dataAccessDependencies.ArchiveStatisticMigrationRepository.UpdateLabel(parameters.ArchiveId, parameters.LabelValue);
                var notificationMessage = NotificationMessage.Create(
                            "Edit_Archive_Label_Notification_Message",
                            configurationEntry.Name,
                            parameters.ArchiveId,
                            oldArchiveLabel,
                            parameters.LabelValue);
                return new NotificationActionResult<bool>(PublishCustomerInfoNotification(
                            NotificationMessage.Create("Edit_Archive_Label_Notification_Title", null),
                            notificationMessage),
                        Dependencies.LocalizationProvider)
                { Status = new Status(true, null), Value = true };
            }
            catch (Exception exception)
            {
                Logger6.Error(exception);
                _dependencies.AuditManager.AuditError("Exception while editing archive label", exception);
                return CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Returns the mapped archives of a customer plus, while a migration is running, one extra
        /// entry for it. When the repository returns null, the list starts empty rather than null.
        /// </summary>
        private List<ArchiveModel> SortArchives(Guid customerId)
        {
            var model = new List<ArchiveModel>();
            var archives = _dataAccessDependencies.ArchiveStatisticMigrationRepository.GetAll(customerId);

            if (archives != null)
            {
                model = _dependencies.Mapper.Map<List<ArchiveModel>>(archives);
            }

            try
            {
                // The service caller wraps the request, and .Result blocks until the migration
                // service replies.
                var inProgressState = _serviceCaller.SendMessage(
                    () => _primaryMigrationServiceClient.GetMigrationProcessStateInfo(customerId.ToString())
                        .Result);

                if (inProgressState != null && inProgressState.State == MigrationProcessState.Running)
                {
                    // Id -1 and InProgress true mark an entry that has no stored archive row. It
                    // gets an empty completed time and label because the migration has not
                    // finished.
                    model.Add(new ArchiveModel
                    {
                        Id = -1,
                        CompletedTime = string.Empty,
                        InProgress = true,
                        StartDate = inProgressState.StartTime,
                        StartTime = inProgressState.StartTime.ToString(CultureInfo.InvariantCulture),
                        Destination = inProgressState.Destination,
                        Source = inProgressState.Source,
                        EditableLabel = string.Empty
                    });
                }
            }
            catch (ServiceCommunicationException serviceCommunicationException)
            {
                // Only communication failures are caught. They are logged with a localized message
                // and the stored archives are still returned; other exceptions propagate to the
                // caller.
                Logger6.Error(
                    serviceCommunicationException,
                    Localizer.Get("Configuration_Commands_Failed_ServiceIsDown"));
            }

            return model;
        }
    }
}
