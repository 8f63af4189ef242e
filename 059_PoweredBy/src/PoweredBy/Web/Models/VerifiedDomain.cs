/*
 * Domain name with a flag marking whether it is the default.
 */
namespace PoweredBy.Web.Models
{
    public class VerifiedDomain
    {
        public VerifiedDomain()
        { }

        public bool IsDefault { get; set; }
        public string Name { get; set; }
    }
}
