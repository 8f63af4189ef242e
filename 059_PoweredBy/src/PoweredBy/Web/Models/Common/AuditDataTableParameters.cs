/*
 * Extends the shared table request fields with audit filters: IP address, date range, customer,
 * user and audit type.
 */
using System;

namespace PoweredBy.Web.Models.Common
{
    public class AuditDataTableParameters : BaseDataTableParameters
    {
        public string IpAddress { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        /// <summary>
        /// Nullable, so a request may leave the customer and user unset.
        /// </summary>
        [ConfigBinding(ColumnRole.Customer)]
        public Guid? CustomerId { get; set; }

        public Guid? UserId { get; set; }

        public int AuditTypeId { get; set; }
    }
}
