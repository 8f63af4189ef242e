/*
 * Two plain data classes, StartPowerShellFunction and StopPowerShellFunction, share the same
 * identifiers, PowerShellFunctionContext and parameter dictionary. Only the first has an optional
 * Timeout, and only the second an Output of ActionResult<PowerShellReturnOutput>.
 */
namespace MelveVia.Grpc.Common.Models
{
    using System;
    using System.Collections.Generic;
    using Common;
    using Common.Models;
    using mireza.Migration.Core;

    public class StartPowerShellFunction
    {
        public string Id { get; set; }
        public Guid ConfigurationId { get; set; }
        public PowerShellFunctionContext Context { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ProjectId { get; set; }
        public int PlatformConnectionId { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so entries can be added without a null check, though the
        /// public setter can still replace it with null.
        /// </summary>
        public IDictionary<string, object> ContextParameters { get; set; } = new Dictionary<string, object>();

        public TimeSpan? Timeout { get; set; }
    }

    public class StopPowerShellFunction
    {
        public string Id { get; set; }
        public Guid ConfigurationId { get; set; }
        public PowerShellFunctionContext Context { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public Guid ProjectId { get; set; }
        public int PlatformConnectionId { get; set; }

        public IDictionary<string, object> ContextParameters { get; set; } = new Dictionary<string, object>();

        public ActionResult<PowerShellReturnOutput> Output { get; set; }
    }
}
