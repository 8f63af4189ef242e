using System;

namespace PoweredBy.Web.Models.Projects
{
    /// <summary>
    /// Azure service principal creation script parameters
    /// </summary>
    public class CreateAzureApplicationScriptModel
    {
        public CreateAzureApplicationScriptModel() { }
        /// <summary>
        /// Gets or sets migration configuration id
        /// </summary>
        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }
        /// <summary>
        /// Gets or sets whether script is for import or for export procedure
        /// </summary>
        public bool IsImport { get; set; }

        /// <summary>
        /// Sent with the script request, so it must not be logged or written back to the page.
        /// </summary>
        public string GraphToken { get; set; }

        /// <summary>
        /// Numeric platform environment value.
        /// </summary>
        public int AzureEnvironment { get; set; }

        public string Domain { get; set; }

        public int PlatformConnectionId { get; set; }
    }
}
