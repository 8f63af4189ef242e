using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using System;

namespace PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// Adds one row to a connection test: whether the Redis server that keeps migration history for
/// this configuration answers a ping.
/// </summary>
public class RedisTestConnection : BaseTest
{
    public RedisTestConnection(ITestConnectionDependencies dependencies, TestConnectionResult testConnectionResult)
        : base(dependencies, testConnectionResult)
    {
    }

    public override int TestIterations => 1;

    public override void Start(Configuration configuration, Guid configurationId)
    {
        var row = new TestStateResult { Title = "Redis", Status = TestConnectionStatus.Testing, Message = TestingMessage };
        AddTestResult(row);
        try
        {
            var connection = RedisConnectionHelper.GetCachedConnection(configuration, nameof(RedisTestConnection));
            connection.GetDatabase().Ping();
            UpdateResult(row.Id, TestConnectionStatus.Success, SuccessTestMessage);
        }
        catch (Exception e)
        {
            UpdateResult(row.Id, TestConnectionStatus.Error, string.Format(FailedTestMessage, e.Message));
        }
    }
}
