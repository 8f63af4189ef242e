/*
 * Selects whether a Vault migration covers mail, chat or Drive.
 */
namespace mireza.Migration.Google.Vault
{
  public enum VaultMigrationType
  {
    Mail,
    Chat,
    Drive
  }
}
