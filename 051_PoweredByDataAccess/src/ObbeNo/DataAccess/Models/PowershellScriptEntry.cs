/*
 * Holds one PowerShell script record filled from stored procedure results, keyed by an int through
 * EntityBase, with run order, classification enums and a retry flag.
 */
using System;
using PoweredBy.Common.Models;

namespace PoweredBy.DataAccess.Models
{
    public class PowershellScriptEntry : EntityBase<int>
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Script { get; set; }
        public int ExecutionOrder { get; set; }
        public PowershellScriptType? Type { get; set; }
        public PowershellScriptCategory Category { get; set; }
        public PowershellScriptStage Stage { get; set; }
        /// <summary>
        /// The repository tests this with HasFlag, so one value can combine several platforms.
        /// </summary>
        public PowershellScriptPlatform Platform { get; set; }
        public string LinkedPowershellScriptIds { get; set; }
        public Boolean Retryable { get; set; }
    }
}
