/*
 * Uploads a report file under a Guid id to a given storage service, optionally deleting the local
 * file, and deletes stored objects by name asynchronously.
 */
using mireza.Migration.Google.LargeFileUpload;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PoweredBy.Domain.LargeFileUpload;

public interface ILargeFileUploadProcessor
{
	void Upload( ILargeFileStorageService storageService, Guid id, FileInfo reportFile, bool deleteFileAfterUpload = false );

	Task Delete( ILargeFileStorageService storageService, string objectName );
}
