/*
 * Stores and reads scan report upload records by calling named database functions through the base
 * repository, with one constant per function. Each method validates its argument and then passes
 * an anonymous object whose property names become the function's parameters. Insert sends only the
 * id, report fields, state and start date. The signed URL, object name and expiration are supplied
 * later through Update. The state enum is sent as a short in both calls.
 */
namespace PoweredBy.DataAccess.PostgreRepositories
{
    using MelveVia.Grpc.Common.Models.Enums;
    using mireza.Common;
    using PoweredBy.DataAccess.Models;
    using PoweredBy.DataAccess.Repositories.Interfaces;
    using System;
    using System.Collections.Generic;

    public class ScanReportUploadRepository : BaseQueryRepositoryPostgre, IScanReportUploadRepository
    {
        private const string DELETE_FUNCTION = "DeleteScanReportUpload";
        private const string GET_SCAN_REPORT_UPLOAD_BY_REPORT_ID_FUNCTION = "GetScanReportUploadByReportId";
        private const string GET_SCAN_REPORT_UPLOAD_FUNCTION = "GetScanReportUpload";
        private const string UPDATE_SCAN_REPORT_UPLOAD_FUNCTION = "UpdateScanReportUpload";
        private const string GET_EXPIRED_SCAN_REPORT_UPLOADS_FUNCTION = "GetExpiredScanReportUploads";
        private const string INSERT_SCAN_REPORT_UPLOAD_FUNCTION = "InsertScanReportUpload";

        public ScanReportUploadRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) : base(connectionFactory, retryExecuter)
        {
        }

        public void Delete(Guid id)
        {
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            ExecuteFunction(DELETE_FUNCTION, new { Id = id });
        }

        public ScanReportUploadEntry GetById(Guid id)
        {
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            return ExecuteSingleFunctionInternal<ScanReportUploadEntry>(GET_SCAN_REPORT_UPLOAD_FUNCTION, new { Id = id });
        }

        public ScanReportUploadEntry GetByReportId(string reportId)
        {
            ThrowIf.Argument.IsEmpty(reportId, nameof(reportId));
            return ExecuteSingleFunctionInternal<ScanReportUploadEntry>(GET_SCAN_REPORT_UPLOAD_BY_REPORT_ID_FUNCTION, new { ReportId = reportId });
        }

        public IList<ScanReportUploadEntry> GetExpired()
        {
            // The expired-uploads function takes no arguments, so parameters is passed as null.
            return ExecuteListFunctionInternal<ScanReportUploadEntry>(GET_EXPIRED_SCAN_REPORT_UPLOADS_FUNCTION, parameters: null);
        }

        public void Insert(ScanReportUploadEntry entry)
        {
            ThrowIf.Argument.IsNull(entry, nameof(entry));
            // The enum is cast to short so its numeric value is what gets sent.
            ExecuteFunction(INSERT_SCAN_REPORT_UPLOAD_FUNCTION, new { Id = entry.Id, ReportId = entry.ReportId, ReportName = entry.ReportName, State = (short)entry.State, StartDate = entry.StartDate });
        }

        /// <summary>
        /// A null signedUrl or objectName is sent as an empty string, while a null expirationDate
        /// is passed through as null.
        /// </summary>
        public void Update(Guid id, ScanReportUploadState state, string signedUrl = null, string objectName = null, DateTime? expirationDate = default)
        {
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            ExecuteFunction(UPDATE_SCAN_REPORT_UPLOAD_FUNCTION, new
            {
                Id = id,
                State = (short)state,
                SignedUrl = signedUrl ?? string.Empty,
                ObjectName = objectName ?? string.Empty,
                ExpirationDate = expirationDate
            });
        }
    }
}
