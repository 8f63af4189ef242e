/*
 * Declares a contract whose implementers receive migration settings through mostly write-only
 * properties and turn message content into bytes for one destination email address.
 */
using System.Collections.Generic;

namespace mireza.Common.Interfaces
{
    public interface ITorletra
    {
        /// <summary>
        /// Only this property has a getter, so callers can read back the domain list after setting
        /// it.
        /// </summary>
        System.Collections.Generic.List<string> MigrationDomains { get;  set; }
        string DefaultPolicyOwnerSmtpAddress { set; }
        string TokenID { set; }
        string Secret { set; }
        string OrganizationPublicKey { set; }
        string MigrationAcmHostName { set; }
        string MigrationAccountsHostName { set; }
        string DebugIncludeRecipientSmtpAddr { set; }
        string ChilKatAssemblyFileNameOverride { set; }
        string MigrationVendor { set; }
        string MigrationVendorVersion { set; }
        string MigrationUuid { set; }
        string DebugOverrideSenderSmtpAddr { set; }

        byte[] GetBytes(byte[] content, string destinationEmailAddress);
    }
}
