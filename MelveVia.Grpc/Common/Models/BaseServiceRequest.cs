using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A request to the migration service on behalf of the signed-in user (who, from where), for one project's configuration.
    /// </summary>
    public class BaseServiceRequest : UserContext
    {
        public string ApplicationName { get; set; }
    }
}
