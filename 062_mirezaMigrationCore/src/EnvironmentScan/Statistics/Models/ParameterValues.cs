namespace mireza.Migration.Core.EnvironmentScan.Statistics.Models
{
    /// <summary>
    /// The parameters of the scan statistics queries (@RequestId, @Limit), as an object whose
    /// property names are the parameter names.
    /// </summary>
    public class ParameterValues
    {
        /// <summary>Id of the scan request whose rows are counted (migrationRequestSourceAppsId).</summary>
        public string RequestId { get; set; }

        /// <summary>Item count at which the scan's limit is met.</summary>
        public int Limit { get; set; }
    }
}
