/*
 * Declares two bus message types with the same export-state ResponseContainer base, one used as
 * the message and one as its response.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class CheckExportMigrationHistoryStateMessage : ResponseContainer<ExportMigrationHistoryFromRedisToSqliteState> , IMessage
    {

    }

    public class CheckExportMigrationHistoryStateResponse : ResponseContainer<ExportMigrationHistoryFromRedisToSqliteState>, IMessage
    {
    }
}
