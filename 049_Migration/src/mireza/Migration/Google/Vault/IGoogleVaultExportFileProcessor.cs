/*
 * Handles Vault export files. It processes a Cloud Storage file of an export and extracts a
 * mail-content zip entry into an encrypted export file. That file is then fed through a mail
 * archive exporter with statistics, and the isChat flag marks chat content.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EmailArchive;
using ICSharpCode.SharpZipLib.Zip;

namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultExportFileProcessor
  {
    void ProcessMailContentZipStream(
      IUserStatistics userStatistics,
      IMailArchiveExporter mailArchiveExporter,
      ProcessedExportInfo exportInfo,
      VaultEncryptedExportFile encryptedExportFile,
      bool isChat);

    void ProcessFile(
      global::Google.Apis.Vault.v1.Data.Export export,
      ProcessedExportInfo processedExportInfo,
      global::Google.Apis.Vault.v1.Data.CloudStorageFile file);

    VaultEncryptedExportFile ExtractMailContentZipStream(
      ZipFile zipFile,
      ZipEntry entry,
      BackingFileOperation backingFileOperation);
  }
}
