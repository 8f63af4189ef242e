using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// The configuration of a project changed; the browsers reload it.
    /// </summary>
    public class ProjectConfigurationChangedInfo
    {
        public string ConfigurationId { get; set; }
    }
}
