/*
 * Declares read-only queries for PowerShell script entries: all of them, by type, by a set of ids,
 * or by a set of ids narrowed to one category and stage, each returning a sequence.
 */
using System.Collections.Generic;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IPowershellScriptRepository
    {
        IEnumerable<PowershellScriptEntry> GetAll();
        IEnumerable<PowershellScriptEntry> GetForType(PowershellScriptType type);
        IEnumerable<PowershellScriptEntry> GetForIds(IEnumerable<int> ids);
        IEnumerable<PowershellScriptEntry> GetForIdsCategoryAndStage(IEnumerable<int> ids, PowershellScriptCategory category, PowershellScriptStage stage);
    }
}
