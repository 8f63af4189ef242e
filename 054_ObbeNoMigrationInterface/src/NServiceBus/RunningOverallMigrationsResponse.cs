/*
 * Reply container whose Data maps string keys to MigrationProcessState values, or whose Exception
 * reports a failure.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System.Collections.Generic;
    using Common.Models;
    using global::NServiceBus;

    public class RunningOverallMigrationsResponse:ResponseContainer<Dictionary<string, MigrationProcessState>>, IMessage
    {
    }
}
