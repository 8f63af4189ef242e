/*
 * A tenant with a string id and its verified domains.
 */
namespace PoweredBy.Web.Models
{
    using System.Collections.Generic;

    public class Tenant
    {
        public string Id { get; set; }

        public List<VerifiedDomain> VerifiedDomains { get; set; }
    }
}
