/*
 * Flag values for log kinds, each a separate bit so they can be combined: Service | ServiceTrace
 * is 6. All is -1, which sets every bit.
 */
using System;
using System.ServiceModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    [Flags]
    public enum LogType
    {
        None = 0,
        UserTrace = 1,
        Service = 2,
        ServiceTrace = 4,
        All = -1,
        Audit = 8,
        Configuration = 16,
        Console = 32,
        Exceptions = 64,
        Export = 128,
        Import = 256,
        Migration = 512,
        TraceLogs = 1024,
        UserLogs = 2048
    }
}
