/*
 * Adds an opt-in trace flag, default false, to the item parameters.
 */
namespace PoweredBy.Web.Models.Progress
{
    public class RestartMigrationItemParameters : MigrationItemParameters
    {
        public bool EnableTrace { get; set; } = false;
    }
}
