using Google.Apis.Vault.v1.Data;

namespace mireza.Migration.Google.Vault
{
    /// <summary>
    /// Contract that turns a corpus and a Vault Export into a ProcessedExportInfo.
    /// </summary>
    public interface IGoogleVaultExportFileProcessor
    {
        ProcessedExportInfo DownloadFilesAndBuildExportInfo(string corpus, Export export);
    }
}
