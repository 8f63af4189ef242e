/*
 * Names role definitions with fixed integer ids. NotFound is zero, so a default RoleDefId reads as
 * NotFound.
 */
using NLog;

// ReSharper disable InconsistentNaming
// ReSharper disable ConvertIfStatementToConditionalTernaryExpression

namespace mireza.Migration.Core.OneDriveSharePoint
{
   public enum RoleDefId
   {
      Contribute = 1073741827,
      Read = 1073741826,
      NotFound = 0,
      FullControl = 1073741829,
      LimitedAccess = 1073741825,
      Design = 1073741828,
      Edit = 1073741830,
      Viewer = 1073741924
   }
}
