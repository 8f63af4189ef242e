/*
 * Contract for starting a report upload and deleting a stored report by object name through a
 * given storage service.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using mireza.Migration.Google.EnvironmentScan;

namespace PoweredBy.Domain.EnvironmentScan
{
    public interface IEnvironmentScanReportProcessor
    {
        void Upload(IEnvironmentReportStorageService storageService, Guid id, FileInfo reportFile);

        Task Delete(IEnvironmentReportStorageService storageService, string objectName);
    }
}
