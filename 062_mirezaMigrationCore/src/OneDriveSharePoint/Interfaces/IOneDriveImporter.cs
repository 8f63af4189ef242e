/*
 * Contract for importing into OneDrive or SharePoint. It covers channel messages, a single
 * document id with ACL recipients, lists of ids handled as documents or as a batch, and a
 * PostImport step.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IOneDriveImporter
    {
        List<UploadedDocument> ProcessChannelMessages(IUserStatistics statistics,string source);
        List<UploadedDocument> ProcessDocumentId(IUserStatistics statistics, string source, List<AclItem> recipients);
        /// <summary>
        /// Shares the callback, stream getter, foldersOnly flag and hash refresher with
        /// ProcessBatch, and adds isManagedBatch, which defaults to false.
        /// </summary>
        void ProcessDocuments(IUserStatistics statistics, List<string> ids, Action<Exception> threadExceptionCallback, DisposableStreamGetter streamGetterGetter, bool foldersOnly, GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch = false);
        void PostImport();
        void ProcessBatch(IUserStatistics statistics, List<string> batchIds, Action<Exception> threadExceptionCallback, DisposableStreamGetter streamGetterGetter, bool foldersOnly, GetRefreshedSourceFileHash refreshFileHash);
    }
}
