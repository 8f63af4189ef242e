/*
 * Contract for starting and stopping Office CoExistence, each driven by its own options message
 * type.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MasterService.CoExistence
{
    using global::NServiceBus;

    /// <summary>Interface into Office CoExistence service library.</summary>
    public interface IOfficeCoExistenceService
    {
        void Start(StartOfficeCoExistence options);

        void Stop(StopOfficeCoExistence options);
    }
}
