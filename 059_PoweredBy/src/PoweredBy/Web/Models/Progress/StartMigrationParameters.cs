/*
 * Extends the progress parameters with the mode in which to start.
 */
using PoweredBy.Web.Enums;

namespace PoweredBy.Web.Models.Progress
{
    public class StartMigrationParameters : ProgressParameters
    {
        public StartMode Mode { get; set; }
    }
}
