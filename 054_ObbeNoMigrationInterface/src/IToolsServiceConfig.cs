namespace ObbeNo.MigrationInterface
{
    public interface IToolsServiceConfig
    {
        int Timeout { get; }
    }
}
