/*
 * Supplies the tools bus timeout, fixed at 120000 milliseconds, which is 2 minutes.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    public interface IToolsServiceConfig
    {
        int Timeout { get; }
    }

    public class ToolsServiceConfig : IToolsServiceConfig
    {
        public int Timeout { get; } = 120000;
    }
}
