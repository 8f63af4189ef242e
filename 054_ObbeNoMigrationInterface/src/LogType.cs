using System;
using System.ServiceModel;

namespace PoweredBy.MigrationInterface
{
    [Flags]
    public enum LogType
    {
        None = 0,
        UserTrace = 1,
        Service = 2,
        ServiceTrace = 4,
        All = -1
    }
}
