/*
 * Adds a settable restart-required flag to the inherited ItemToMigrate data.
 */
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.MasterService
{
  public class NextItemToMigrate: ItemToMigrate
  {
    public bool RestartRequired { get; set; }
  }
}
