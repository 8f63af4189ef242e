using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Clears the migration history of the given migration items.
    /// </summary>
    public class ClearHistoryRequest : BaseToolsRequest
    {
    }
}
