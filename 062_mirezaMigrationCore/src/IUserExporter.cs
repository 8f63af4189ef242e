/*
 * Declares a disposable exporter that processes one UserConfiguration and returns a ResultStatus.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core
{
    public interface IUserExporter : IDisposable
    {
        ResultStatus Process(UserConfiguration user);
    }
}
