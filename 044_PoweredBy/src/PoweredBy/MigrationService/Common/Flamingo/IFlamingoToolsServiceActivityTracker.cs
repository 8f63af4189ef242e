/*
 * Contract for reporting completed connection tests and migration-item imports as user activity,
 * with an errors dictionary or a Status carrying each outcome.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.TestConnection;

namespace PoweredBy.MigrationService.Common.Flamingo
{
    public interface IFlamingoToolsServiceActivityTracker
    {
        Task TrackTestConnectionCompleted(TestConnectionRequest testConnectionRequest, Dictionary<string,string> errors);
        Task TrackImportItemsCompleted(ImportMigrationItemsFromSourceRequest request, Status status);
    }
}
