/*
 * Carries the inputs for running a PowerShell script: an optional configuration id, the script
 * string, name-value replacement variables, a step label and three switches. No field has an
 * initializer, so ReplacementVars is null and every switch is false until set.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class ExecutePowershellParametersDto
    {
        /// <summary>
        /// Nullable, so a missing configuration id can be told apart from any Guid; it stays null
        /// unless set.
        /// </summary>
        private System.Nullable<System.Guid> configurationIdField;

        private string scriptField;

        /// <summary>
        /// Not initialized, unlike PowerShellFunctionContext.Parameters, so code that reads it must
        /// handle null before iterating.
        /// </summary>
        private System.Collections.Generic.List<mireza.Common.NameValueStringPair> replacementVarsField;

        private string stepField;

        /// <summary>
        /// Named ThrowException in the singular here, while PowerShellFunctionContext calls its
        /// flag ThrowExceptions.
        /// </summary>
        private bool throwExceptionField;

        private bool checkUsersOnlyField;

        private bool isImportField;

        public ExecutePowershellParametersDto()
        {
        }

        public System.Nullable<System.Guid> ConfigurationId
        {
            get
            {
                return this.configurationIdField;
            }
            set
            {
                this.configurationIdField = value;
            }
        }

        public string Script
        {
            get
            {
                return this.scriptField;
            }
            set
            {
                this.scriptField = value;
            }
        }

        public System.Collections.Generic.List<mireza.Common.NameValueStringPair> ReplacementVars
        {
            get
            {
                return this.replacementVarsField;
            }
            set
            {
                this.replacementVarsField = value;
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

        public bool ThrowException
        {
            get
            {
                return this.throwExceptionField;
            }
            set
            {
                this.throwExceptionField = value;
            }
        }

        public bool CheckUsersOnly
        {
            get
            {
                return this.checkUsersOnlyField;
            }
            set
            {
                this.checkUsersOnlyField = value;
            }
        }

        public bool IsImport
        {
            get
            {
                return this.isImportField;
            }
            set
            {
                this.isImportField = value;
            }
        }
    }
}
