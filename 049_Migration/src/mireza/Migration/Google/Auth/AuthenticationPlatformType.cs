/*
 * Names five export and import platforms, across Apps, Cloud Storage and Vault, for
 * authentication.
 */
namespace mireza.Migration.Google.Auth
{
  public enum AuthenticationPlatformType
  {
    GoogleAppsExport,
    GoogleAppsImport,
    GoogleCloudStorageExport,
    GoogleCloudStorageImport,
    GoogleVaultExport
  }
}
