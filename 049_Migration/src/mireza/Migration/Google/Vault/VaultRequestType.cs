/*
 * Names the seven Vault request kinds, covering matters, exports and holds.
 */
namespace mireza.Migration.Google.Vault
{
  public enum VaultRequestType
  {
    CreateMatter,
    CloseMatter,
    DeleteMatter,
    CreateExport,
    DeleteExport,
    CreateHold,
    DeleteHold
  }
}
