using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A migration status as the services report it (mapped to the portal's model).
    /// </summary>
    public class MigrationStatus
    {

    }
}
