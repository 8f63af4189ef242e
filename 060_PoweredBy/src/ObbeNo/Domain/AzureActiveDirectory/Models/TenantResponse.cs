/*
 * Wraps a list of Tenant objects under a property named Value, which starts as an empty list
 * rather than null.
 */
namespace PoweredBy.Domain.AzureActiveDirectory.Models
{
    using System.Collections.Generic;

    public class TenantResponse
    {
        private List<Tenant> value = new List<Tenant>();

        public TenantResponse()
        {
        }

        public List<Tenant> Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
