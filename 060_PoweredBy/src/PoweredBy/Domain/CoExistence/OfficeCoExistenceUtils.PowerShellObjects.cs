using System.Collections;
using System.Management.Automation;
using PoweredBy.Domain.Models.CoExistence;

namespace PoweredBy.Domain.CoExistence
{
    /// <summary>
    /// Reading of the objects that the co-existence PowerShell functions return (Exchange
    /// organization relationships and mail contacts).
    /// </summary>
    public partial class OfficeCoExistenceUtils
    {
        private OfficeCoExistenceRelationship ParsePsObjectToOfficeCoExistenceRelationship(PSObject psObject)
        {
            return new OfficeCoExistenceRelationship
            {
                Identity = ReadText(psObject, nameof(OfficeCoExistenceRelationship.Identity)),
                Name = ConvertPropertyValueToType<string>(psObject, nameof(OfficeCoExistenceRelationship.Name)),
                DomainNames = ReadStrings(psObject, nameof(OfficeCoExistenceRelationship.DomainNames)),
                Enabled = ConvertPropertyValueToType<bool>(psObject, nameof(OfficeCoExistenceRelationship.Enabled))
            };
        }

        /// <summary>
        /// Exchange returns the contact's display name as Name (else DisplayName) and its address
        /// as PrimarySmtpAddress (else ExternalEmailAddress, with any "SMTP:" prefix removed).
        /// </summary>
        private CoExistenceMailContact CreateContactFromRemotePSObject(PSObject psObject)
        {
            var name = ReadText(psObject, "Name") ?? ReadText(psObject, "DisplayName");
            var email = ReadText(psObject, "PrimarySmtpAddress") ?? ReadText(psObject, "ExternalEmailAddress");
            if (email != null && email.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase))
            {
                email = email.Substring("SMTP:".Length);
            }

            return new CoExistenceMailContact { Name = name, Email = email };
        }

        private static string ReadText(PSObject psObject, string name)
        {
            var value = psObject.Members[name]?.Value;
            if (value is PSObject wrapped)
            {
                value = wrapped.BaseObject;
            }

            var text = value?.ToString();
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static List<string> ReadStrings(PSObject psObject, string name)
        {
            var value = psObject.Members[name]?.Value;
            if (value is PSObject wrapped)
            {
                value = wrapped.BaseObject;
            }

            if (value is string single)
            {
                return new List<string> { single };
            }

            var result = new List<string>();
            if (value is IEnumerable items)
            {
                foreach (var item in items)
                {
                    if (item != null)
                    {
                        result.Add(item.ToString());
                    }
                }
            }

            return result;
        }
    }
}
