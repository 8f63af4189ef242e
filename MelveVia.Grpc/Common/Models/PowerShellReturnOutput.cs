using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// What a PowerShell script or function that the service ran returned.
    /// </summary>
    public class PowerShellReturnOutput
    {
        public string Value { get; set; }
    }
}
