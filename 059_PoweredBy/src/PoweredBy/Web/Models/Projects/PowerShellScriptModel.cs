using System;

namespace PoweredBy.Web.Models.Projects
{
    /// <summary>
    /// Service principal creation script parameters
    /// </summary>
    public class PowershellScriptModel
    {
        public PowershellScriptModel() { }

        /// <summary>
        /// Gets or sets whether script is for import or for export procedure
        /// </summary>
        public bool IsImport { get; set; }
        /// <summary>
        /// Gets or sets whether script is not depend on configuration, and does not required configuration context
        /// </summary>
        public bool NoConfigurationContext { get; set; }
        /// <summary>
        /// Gets or sets AD powershell script
        /// </summary>
        public string Script { get; set; }
        /// <summary>
        /// Gets or sets migration configuration id
        /// </summary>
        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }
    }

    /// <summary>
    /// Service principal creation script parameters
    /// </summary>
    public class PowerShellScriptParameters
    {
        /// <summary>
        /// Script text submitted back for one configuration.
        /// </summary>
        public PowerShellScriptParameters() { }
        /// <summary>
        /// Gets or sets migration configuration id
        /// </summary>
        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets powershell script
        /// </summary>
        public string Script { get; set; }
    }
}
