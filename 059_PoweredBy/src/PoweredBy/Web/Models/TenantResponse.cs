/*
 * Wraps a list of tenants under a property named Value.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models
{
    public class TenantResponse
    {
        public List<Tenant> Value { get; set; }
    }
}
