using System;
using System.IO;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Collects the logs of one migration (or of the service) into a stream.
    /// </summary>
    public interface ILogProvider
    {
        event EventHandler GenerateError;

        Task<Stream> Generate();
    }
}
