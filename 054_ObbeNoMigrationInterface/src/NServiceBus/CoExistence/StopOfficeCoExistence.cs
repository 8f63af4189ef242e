/*
 * Plain payload naming the string id and configuration for a stop request.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class StopOfficeCoExistence
    {
        public string Id { get; set; }
        public Guid ConfigurationId { get; set; }
    }
}
