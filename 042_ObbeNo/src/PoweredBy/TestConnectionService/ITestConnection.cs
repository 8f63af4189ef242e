/*
 * Contract for a connection test that starts from a configuration and its id, can be stopped, and
 * reports a result.
 */
using mireza.Migration.Core;

namespace PoweredBy.TestConnectionService;

public interface ITestConnection
{
    void Start(Configuration configuration, Guid configurationId);

    void Stop();

    TestConnection.TestConnectionResult GetResult();

    int TestIterations { get; }

    int PlatformConnectionId { get; set; }
}
