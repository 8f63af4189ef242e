/*
 * Describes one domain by its Name and an IsDefault flag. IsDefault starts false and Name starts
 * as an empty string.
 */
namespace PoweredBy.Domain.AzureActiveDirectory.Models
{
    public class VerifiedDomain
    {
        private bool isDefault;
        private string name = string.Empty;

        public VerifiedDomain()
        {
        }

        public bool IsDefault
        {
            get { return this.isDefault; }
            set { this.isDefault = value; }
        }
        
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
    }
}
