/*
 * Nested license view data. A top-level record with key, status, messages and a trial flag holds
 * per-domain usage counts. Those counts in turn list one entry for each source and destination
 * platform pair, with its expiry and license type.
 */
using PoweredBy.Domain.License;
using System.Collections.Generic;

namespace PoweredBy.Web.Models
{
    public class LicenseInfoModel
    {
        public string Key { get; set; }
        public LicenseStatus State { get; set; }
        public string LicenseMessage { get; set; }
        public string DomainInfo { get; set; }
        public LicenseDomainInfo Data { get; set; }
        public bool Trial { get; set; }
    }

    public class LicenseDomainInfo
    {
        public string Domain { get; set; }
        public int UsedCount { get; set; }
        public int MaxCount { get; set; }
        public List<LicensePlatformInfo> Platforms { get; set; }
    }

    public class LicensePlatformInfo
    {
        public string Source { get; set; }
        public string Destination { get; set; }
        public System.DateTime Expiry { get; set; }
        /// <summary>
        /// Set independently of Expiry; nothing here computes it from that date.
        /// </summary>
        public bool IsExpired { get; set; }
        public mireza.Migration.Core.LicenseV2.LicenseType LicenseType { get; set; }
    }
}
