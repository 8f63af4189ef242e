/*
 * Plain payload naming the configuration, customer, project and user for a start request, plus a
 * contact cleanup flag.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class StartOfficeCoExistence
    {
        public string Id { get; set; }
        public Guid CustomerId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid UserId { get; set; }
        public Guid ConfigurationId { get; set; }
        public bool CleanupContacts { get; set; }
    }
}
