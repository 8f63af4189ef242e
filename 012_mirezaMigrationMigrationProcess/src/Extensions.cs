/*
 * Converts a MigrationProcessState into the core MigrationState with an if chain. States without a
 * branch, such as Unknown, come back as MigrationState.Unknown.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using PoweredBy.Common.Models;

namespace mireza.Migration.MigrationProcess {
  public static class Extensions {
    public static mireza.Migration.Core.MigrationState ToMigrationState(this MigrationProcessState state) {
      var pbState = mireza.Migration.Core.MigrationState.Unknown;
		  if( state == MigrationProcessState.Aborted) {
					pbState = mireza.Migration.Core.MigrationState.Aborted;
			} else if(state == MigrationProcessState.Encrypted) {
					pbState = mireza.Migration.Core.MigrationState.Encrypted;
			} else if( state == MigrationProcessState.Finished) {
					// Finished, like Licensed below, is reported as Running rather than as a
					// distinct finished value.
					pbState = mireza.Migration.Core.MigrationState.Running;
			} else if( state == MigrationProcessState.Idle) {
					pbState = mireza.Migration.Core.MigrationState.Idle;
			} else if( state == MigrationProcessState.AbortBy) {
					pbState = mireza.Migration.Core.MigrationState.AbortBy;
			} else if (state == MigrationProcessState.Running) {
					pbState = mireza.Migration.Core.MigrationState.Running;
			} else if (state == MigrationProcessState.Licensed) {
					pbState = mireza.Migration.Core.MigrationState.Running;
			}
      return pbState;
    }
  }
}
