using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Text;

namespace mireza.Migration.PowerShell
{
    /// <summary>
    /// Powershell function results
    /// </summary>
    public class PowerShellFunctionResult
    {
        #region Public Properties

        /// <summary>
        /// Success indicator
        /// </summary>
        public bool Success { get; set; } = false;

        /// <summary>
        /// If additional result required from the executed function
        /// </summary>
        public ICollection<PSObject> Result { get; set; } = new Collection<PSObject>();

        /// <summary>
        /// Error message - if any
        /// </summary>
        public string[] Errors { get; set; } = new string[0];

        #endregion

        #region Override methods

        /// <summary>
        /// If results are command lines, it just outputs the one per lines
        /// </summary>
        public override string ToString()
        {
            // Null items and items with a null BaseObject add no line, so the line count can be
            // lower than Result.Count.
            var strBldr = new StringBuilder();
            foreach (var item in Result)
            {
                var baseObj = item?.BaseObject;
                if (!(baseObj is null))
                {
                    // Module info is written out by Description rather than Name, because that is
                    // the value a command line needs here.
                    if (baseObj is PSModuleInfo psModuleInfo)
                    {
                        // command line takes Description instead of Name, so we get confused which one to be used
                        strBldr.AppendLine(psModuleInfo.Description);
                    }
                    else
                    {
                        strBldr.AppendLine(baseObj.ToString());
                    }
                }
            }
            return strBldr.ToString();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Return List of strings from the result object
        /// </summary>
        public List<string> ResultsAsStrings()
        {
            // Unlike ToString, this calls PSObject.ToString for every non-null item and keeps
            // module info as is.
            return Result.Where(d => d != null).Select(d => d.ToString()).ToList();
        }
        #endregion
    }
}
