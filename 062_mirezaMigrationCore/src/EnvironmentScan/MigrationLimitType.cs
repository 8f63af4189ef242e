/*
 * Flags enum: values combine bitwise, so 3 means both limits are exceeded.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan
{
   [Flags]
   public enum MigrationLimitType
   {
      None = 0,
      Office365OverLimit = 1,
      SharedDriveOverLimit = 2
   }
}
