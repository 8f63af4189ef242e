using System;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Keeps one primary migration service per network: the primary registers itself (and keeps
    /// its entry alive), the others ask whether a live primary exists and where it runs.
    /// </summary>
    public interface IPrimaryServiceGuard : IDisposable
    {
        bool IsThereRunningPrimaryService();
        string GetPrimaryServiceHost();
        string GetPrimaryServiceUrl();
        void RegisterPrimaryService(bool updateAliveStatus = true);
    }
}
