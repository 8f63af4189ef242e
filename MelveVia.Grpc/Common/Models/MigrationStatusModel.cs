using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The portal's model of a migration status.
    /// </summary>
    public class MigrationStatusModel
    {

    }
}
