/*
 * Reads PowerShell script entries through named stored procedures using the GetList helper from
 * BaseQueryRepository, then drops entries the current process can't run. Each public method passes
 * its filter values as an anonymous parameter object, turning enums into 16-bit integers and id
 * lists into a table-valued parameter. Every method then chains the same ScriptValidForBuild
 * predicate with LINQ Where. Because Where is deferred, that platform check runs only as callers
 * enumerate the result, and again on each new enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public class PowershellScriptRepository : BaseQueryRepository, IPowershellScriptRepository
    {
        private const string GET_ALL_SP = "GetPowershellScripts";
        private const string GET_FOR_TYPE_SP = "GetPowershellScriptsForType";
        private const string GET_FOR_IDS_SP = "GetPowershellScriptsForIds";
        private const string GET_FOR_IDS_CAT_STAGE_SP = "GetPowershellScriptsForIdsCategoryAndStage";

        public PowershellScriptRepository(
            IConnectionFactory connectionFactory,
            IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        public IEnumerable<PowershellScriptEntry> GetAll()
        {
            return GetList<PowershellScriptEntry>(GET_ALL_SP).Where(ScriptValidForBuild);
        }

        public IEnumerable<PowershellScriptEntry> GetForType(PowershellScriptType type)
        {
            // Convert.ToInt16 sends the enum's underlying value as a short and throws
            // OverflowException if that value falls outside the short range.
            return GetList<PowershellScriptEntry>(GET_FOR_TYPE_SP, new { type = Convert.ToInt16(type) }).Where(ScriptValidForBuild);
        }

        public IEnumerable<PowershellScriptEntry> GetForIds(IEnumerable<int> ids)
        {
            // The ids go as one table-valued parameter of the database type [dbo].[Array], so a
            // single call covers any number of ids.
            return GetList<PowershellScriptEntry>(GET_FOR_IDS_SP, new { ids = DbHelpers.AsTableValuedParameter(enumerable: ids, typeName: "[dbo].[Array]") }).Where(ScriptValidForBuild);
        }

        public IEnumerable<PowershellScriptEntry> GetForIdsCategoryAndStage(IEnumerable<int> ids, PowershellScriptCategory category, PowershellScriptStage stage)
        {
            return GetList<PowershellScriptEntry>(GET_FOR_IDS_CAT_STAGE_SP, new
            {
                ids = DbHelpers.AsTableValuedParameter(enumerable: ids, typeName: "[dbo].[Array]"),
                category = Convert.ToInt16(category),
                stage = Convert.ToInt16(stage)
            }).Where(ScriptValidForBuild);
        }

        /// <summary>
        /// Rejects an entry only when its Platform flags include Launch and
        /// PlatformHelper.ExecutingAs32Bit reports true; every other entry passes.
        /// </summary>
        private bool ScriptValidForBuild(PowershellScriptEntry script)
        {
            // Check for launch platform support
            if ((script.Platform.HasFlag(PowershellScriptPlatform.Launch)) && PlatformHelper.ExecutingAs32Bit())
            {
                return false;
            }
            return true;
        }
    }
}
