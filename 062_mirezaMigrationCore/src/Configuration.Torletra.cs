namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// Torletra message encryption: whether it is on, the domains whose mail it handles (the
        /// import domain is always added), the policy owner, and the account (token id, secret,
        /// organization public key) and migration id given by Torletra.
        /// </summary>
        [GlobalSetting]
        public bool TorletraEnabled { get; set; }

        [GlobalSetting]
        public List<string> TorletraMigrationDomains { get; set; } = new List<string>();

        [GlobalSetting]
        public string TorletraDefaultPolicyOwnerSmtpAddress { get; set; }

        [GlobalSetting]
        public string TorletraTokenID { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string TorletraSecret { get; set; }

        [GlobalSetting]
        public string TorletraOrganizationPublicKey { get; set; }

        [GlobalSetting]
        public string TorletraMigrationUuId { get; set; }
    }
}
