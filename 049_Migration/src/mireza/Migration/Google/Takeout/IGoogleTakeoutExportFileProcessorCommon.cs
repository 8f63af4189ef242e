/*
 * Produces TakeoutEncryptedExportFile wrappers from a bucket manifest download, a zip entry
 * extraction or a local file. It can also reopen one as a crypto stream that deletes its file on
 * dispose.
 */
using mireza.Common;
using ICSharpCode.SharpZipLib.Zip;

namespace mireza.Migration.Google.Takeout
{
  public interface IGoogleTakeoutExportFileProcessorCommon
  {
    TakeoutEncryptedExportFile DownloadTakeoutExportFile(GoogleTakeoutUserBucketFilesManifestItem bucketItem, bool disposeStreamOnDownloadCompletion = false);

    TakeoutEncryptedExportFile GetEncryptedExtractedZipStream(ZipFile zipFile, ZipEntry entry, BackingFileOperation backingFileOperation);

    TakeoutEncryptedExportFile OpenCryptoStreamThatDeletesOnDispose(TakeoutEncryptedExportFile encryptedExportFile);

    TakeoutEncryptedExportFile GetEncryptedExtractedFileStream(string localFileName);
  }
}
