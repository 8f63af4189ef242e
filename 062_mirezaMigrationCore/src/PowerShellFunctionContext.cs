/*
 * Describes a PowerShell function call: scripts to load, the function name, named parameters, a
 * step label, and switches for throwing exceptions, an unrestricted execution policy, verbose
 * output and debug output. Only Parameters starts non-null; LoadScripts stays null until assigned,
 * and every switch starts false.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class PowerShellFunctionContext
    {
        /// <summary>
        /// Each entry pairs a ScriptType with a Script string. The list is null by default, so code
        /// that reads it must check before iterating.
        /// </summary>
        private System.Collections.Generic.IList<mireza.Migration.Core.ScriptReference> loadScriptsField;

        private string functionField;

        /// <summary>
        /// Starts as an empty Dictionary with the default comparer, so its keys are case-sensitive,
        /// unlike the case-insensitive O365 caches. Assigning null through the setter replaces it
        /// with null.
        /// </summary>
        private System.Collections.Generic.IDictionary<string, object> parametersField = new System.Collections.Generic.Dictionary<string, object>();

        private string stepField;

        private bool throwExceptionsField;

        private bool setExecutionPolicyUnrestrictedField;

        private bool verboseField;

        private bool debugField;

        public PowerShellFunctionContext()
        {
        }

        public System.Collections.Generic.IList<mireza.Migration.Core.ScriptReference> LoadScripts
        {
            get
            {
                return this.loadScriptsField;
            }
            set
            {
                this.loadScriptsField = value;
            }
        }

        public string Function
        {
            get
            {
                return this.functionField;
            }
            set
            {
                this.functionField = value;
            }
        }

        public System.Collections.Generic.IDictionary<string, object> Parameters
        {
            get
            {
                return this.parametersField;
            }
            set
            {
                this.parametersField = value;
            }
        }

        public string Step
        {
            get
            {
                return this.stepField;
            }
            set
            {
                this.stepField = value;
            }
        }

        public bool ThrowExceptions
        {
            get
            {
                return this.throwExceptionsField;
            }
            set
            {
                this.throwExceptionsField = value;
            }
        }

        public bool SetExecutionPolicyUnrestricted
        {
            get
            {
                return this.setExecutionPolicyUnrestrictedField;
            }
            set
            {
                this.setExecutionPolicyUnrestrictedField = value;
            }
        }

        public bool Verbose
        {
            get
            {
                return this.verboseField;
            }
            set
            {
                this.verboseField = value;
            }
        }

        public bool Debug
        {
            get
            {
                return this.debugField;
            }
            set
            {
                this.debugField = value;
            }
        }
    }
}
