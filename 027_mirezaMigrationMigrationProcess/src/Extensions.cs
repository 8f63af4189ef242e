/*
 * Converts the internal migration process state into the state enum used by the gRPC migration
 * execution messages. The mapping is not one-to-one: several internal states fold into one message
 * state, and any value without a case is returned as Unknown.
 */
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models.Enums;
using MigrationState = MelveVia.Grpc.Protos.MigrationExecution.MigrationState;

namespace mireza.Migration.MigrationProcess
{
  public static class Extensions
  {
    public static MigrationState ToMigrationState(this MigrationProcessState state)
    {
      // Default for any state without a case below.
      var result = MigrationState.Unknown;
      switch (state)
      {
        case MigrationProcessState.Completed:
          result = MigrationState.Completed;
          break;
        case MigrationProcessState.CompletedWithWarnings:
          result = MigrationState.CompletedWithWarnings;
          break;
        case MigrationProcessState.NotStarted:
          result = MigrationState.NotStarted;
          break;
        case MigrationProcessState.Running:
          result = MigrationState.Running;
          break;
        // Stopped is reported as Stopping; Unknown and VolumeCapped are both reported as
        // NotStarted.
        case MigrationProcessState.Stopped:
          result = MigrationState.Stopping;
          break;
        case MigrationProcessState.Unknown:
          result = MigrationState.NotStarted;
          break;
        case MigrationProcessState.VolumeCapped:
          result = MigrationState.NotStarted;
          break;
      }
      return result;
    }
  }
}
