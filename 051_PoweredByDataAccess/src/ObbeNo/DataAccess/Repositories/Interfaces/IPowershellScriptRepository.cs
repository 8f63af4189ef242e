using System.Collections.Generic;
using ObbeNo.Common.Models;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces
{
    /// <summary>
    /// Every method returns only scripts usable by the current process bitness.
    /// </summary>
    public interface IPowershellScriptRepository
    {
        IEnumerable<PowershellScriptEntry> GetAll();
        IEnumerable<PowershellScriptEntry> GetForType(PowershellScriptType type);
        IEnumerable<PowershellScriptEntry> GetForIds(IEnumerable<int> ids);
        IEnumerable<PowershellScriptEntry> GetForIdsCategoryAndStage(IEnumerable<int> ids, PowershellScriptCategory category, PowershellScriptStage stage);
    }
}
