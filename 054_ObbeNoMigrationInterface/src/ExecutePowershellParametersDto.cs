/*
 * Carries the inputs for running a PowerShell script: an optional configuration id, the script
 * text, name-value replacements, a step label, and flags for throwing, checking users only and
 * import.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
namespace PoweredBy.MigrationInterface
{
    public class ExecutePowershellParametersDto
    {
        public Guid? ConfigurationId { get; set; }

        public string Script { get; set; }

        public List<NameValueStringPair> ReplacementVars { get; set; }

        public string Step { get; set; }

        public bool ThrowException { get; set; }

        public bool CheckUsersOnly { get; set; }

        public bool IsImport { get; set; }
    }
}
