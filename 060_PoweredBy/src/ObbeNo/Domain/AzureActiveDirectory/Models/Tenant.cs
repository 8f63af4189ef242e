/*
 * Describes one tenant as an Id plus its list of VerifiedDomain entries. The list starts empty, so
 * it can be enumerated without a null check unless the setter is given null.
 */
namespace PoweredBy.Domain.AzureActiveDirectory.Models
{
    using System.Collections.Generic;

    public class Tenant
    {
        private string id = string.Empty;
        private List<VerifiedDomain> verifiedDomains = new List<VerifiedDomain>();

        public Tenant()
        {
        }

        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }
        
        public List<VerifiedDomain> VerifiedDomains
        {
            get { return this.verifiedDomains; }
            set { this.verifiedDomains = value; }
        }
    }
}
