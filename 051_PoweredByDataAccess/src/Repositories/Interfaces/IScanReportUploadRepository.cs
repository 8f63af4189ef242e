/*
 * Declares storage for scan report upload entries keyed by Guid: insert, delete, state updates
 * with optional signed URL, object name and expiration, lookups by id or report id, and listing
 * expired entries.
 */
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IScanReportUploadRepository
    {
        void Insert(ScanReportUploadEntry entry);
        void Delete(Guid id);
        void Update(Guid id, ScanReportUploadState state, string signedUrl = null, string objectName = null, DateTime? expirationDate = null);
        ScanReportUploadEntry GetById(Guid id);
        ScanReportUploadEntry GetByReportId(string reportId);
        IList<ScanReportUploadEntry> GetExpired();
    }
}
