/*
 * Callback type taking item ids and a completion flag; all defaults to false and exitProcessCode
 * to zero.
 */
namespace mireza.Migration.MigrationProcess.Controllers
{
    using System.Collections.Generic;

    #region Public Delegates

    public delegate void UpdateUserDelegate(List<string> ids, bool migrationComplete, bool all = false, int exitProcessCode = 0);

    #endregion
}
