using System;
using System.Collections.Generic;
using global::Torletra.MailMigration;
using mireza.Common;
using mireza.Common.Interfaces;

namespace mireza.Migration.Torletra
{
    /// <summary>
    /// Implementation of Torletra's ITorletra interface
    /// </summary>
    /// <seealso cref="MarshalByRefObject" />
    /// <seealso cref="ITorletra" />
    public class TorletraImpl : MarshalByRefObject, ITorletra
    {
        private List<string> _migrationDomains;
        private string _defaultPolicyOwnerSmtpAddress;
        private string _tokenId;
        private string _secret;
        private string _organizationPublicKey;

        private string _migrationAcmHostName;
        private string _debugIncludeRecipientSmtpAddr;              //null initially
        private string _chilKatAssemblyFileNameOverride;
        private string _migrationVendor;
        private string _migrationVendorVersion;
        private string _migrationUuid;
        private string _debugOverrideSenderSmtpAddr;                //null initially

        private bool fMigrationSearchKeyIncluded = false;

        #region ITorletra Member Values

        /// <summary>
        /// Gets or sets the migration domains.
        /// </summary>
        /// <value>
        /// The migration domains.
        /// </value>
        public List<string> MigrationDomains { get => _migrationDomains; set => _migrationDomains = value; }

        /// <summary>
        /// Sets the default policy owner SMTP address.
        /// </summary>
        /// <value>
        /// The default policy owner SMTP address.
        /// </value>
        public string DefaultPolicyOwnerSmtpAddress
        {
            set
            {
                _defaultPolicyOwnerSmtpAddress = value;
            }
        }
        private string _getDefaultPolicyOwnerSmtpAddress()
        {
            return _defaultPolicyOwnerSmtpAddress;
        }

        /// <summary>
        /// Sets the token ID.
        /// </summary>
        /// <value>
        /// The token ID.
        /// </value>
        public string TokenID
        {
            set
            {
                _tokenId = value;
            }
        }
        private string _getTokenId()
        {
            return _tokenId;
        }

        /// <summary>
        /// Sets the secret.
        /// </summary>
        /// <value>
        /// The secret.
        /// </value>
        public string Secret
        {
            set
            {
                _secret = value;
            }
        }
        private string _getSecret()
        {
            return _secret;
        }

        /// <summary>
        /// Sets the organization public key.
        /// </summary>
        /// <value>
        /// The organization public key.
        /// </value>
        public string OrganizationPublicKey
        {
            set
            {
                _organizationPublicKey = value;
            }
        }
        private string _getOrganizationPublicKey()
        {
            return _organizationPublicKey;
        }

        /// <summary>
        /// Sets the migration acm host name.
        /// </summary>
        /// <value>
        /// The migration acm host name.
        /// </value>
        public string MigrationAcmHostName
        {
            set
            {
                _migrationAcmHostName = value;
            }
        }
        private string _getMigrationAcmHostName()
        {
            return _migrationAcmHostName;
        }

        /// <summary>
        /// Sets the debug include recipient SMTP addr.
        /// </summary>
        /// <value>
        /// The debug include recipient SMTP addr.
        /// </value>
        public string DebugIncludeRecipientSmtpAddr
        {
            set
            {
                _debugIncludeRecipientSmtpAddr = value;
            }
        }
        private string _getDebugIncludeRecipientSmtpAddr()
        {
            return _debugIncludeRecipientSmtpAddr;
        }

        /// <summary>
        /// Sets the chil kat assembly file name override.
        /// </summary>
        /// <value>
        /// The chil kat assembly file name override.
        /// </value>
        public string ChilKatAssemblyFileNameOverride
        {
            set
            {
                _chilKatAssemblyFileNameOverride = value;
            }
        }
        private string _getChilKatAssemblyFileNameOverride()
        {
            return _chilKatAssemblyFileNameOverride;
        }

        /// <summary>
        /// Sets the migration vendor.
        /// </summary>
        /// <value>
        /// The migration vendor.
        /// </value>
        public string MigrationVendor
        {
            set
            {
                _migrationVendor = value;
            }
        }
        private string _getMigrationVendor()
        {
            return _migrationVendor;
        }

        /// <summary>
        /// Sets the migration vendor version.
        /// </summary>
        /// <value>
        /// The migration vendor version.
        /// </value>
        public string MigrationVendorVersion
        {
            set
            {
                _migrationVendorVersion = value;
            }
        }
        private string _getMigrationVendorVersion()
        {
            return _migrationVendorVersion;
        }


        /// <summary>
        /// Sets the migration uuid.
        /// </summary>
        /// <value>
        /// The migration uuid.
        /// </value>
        public string MigrationUuid
        {
            set
            {
                _migrationUuid = value;
            }
        }
        private string _getMigrationUuId()
        {
            return _migrationUuid;
        }

        /// <summary>
        /// Sets the debug override sender SMTP addr.
        /// </summary>
        /// <value>
        /// The debug override sender SMTP addr.
        /// </value>
        public string DebugOverrideSenderSmtpAddr
        {
            set
            {
                _debugOverrideSenderSmtpAddr = value;
            }
        }
        private string _getDebugOverrideSenderSmtpAddr()
        {
            return _debugOverrideSenderSmtpAddr;
        }
        #endregion

        private MigrationManager _migrationManager = null;
        private object _migrationManagerLock = new object();

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="destinationEmailAddress">The destination email address.</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public byte[] GetBytes(byte[] content, string destinationEmailAddress)
        {
            try
            {
                GeneratedResult _generatedResult;
                lock (_migrationManagerLock)
                {
                    // The manager is built once, on the first call, from the settings present at
                    // that moment, and validation runs then. Setters called after that have no
                    // effect until the config is updated.
                    if (_migrationManager == null)
                    {
                        _migrationManager = new MigrationManager(_createConfig(null));
                    }
                }
                // This call blocks on the async result outside the lock, so messages can be
                // encrypted in parallel on the shared manager.
                _generatedResult = _migrationManager.GenerateTorletraEmail(content, destinationEmailAddress).Result;

                //if we need to update it...
                lock (_migrationManagerLock)
                {
                    // The config is updated only once, with the first non-empty search key
                    // returned. The flag is checked under the lock so that concurrent calls do not
                    // repeat the update.
                    if ((!fMigrationSearchKeyIncluded) && (!string.IsNullOrEmpty(_generatedResult.SearchKey)))
                    {
                        // This builds a fresh config from the current settings, checks them again,
                        // and adds the search key.
                        _migrationManager.UpdateConfig(_createConfig(_generatedResult.SearchKey));

                        fMigrationSearchKeyIncluded = true;
                    }
                }

                return _generatedResult.EncryptedEmail;
            }
            catch (Exception ex)
            {
                // Any failure, including the AggregateException thrown by .Result, is rethrown as
                // a plain Exception carrying only the joined messages. The original type and stack
                // trace are lost.
                throw new Exception(ex.GetMessage());
            }

        }
        /// <summary>
        /// The search key is null for the first config and is set only once a generated result has
        /// supplied one.
        /// </summary>
        private Config _createConfig(string encryptedSearchKeyHexEncoded)
        {
            _validateParameters();
            return new Config
            {
                MigrationDomains = MigrationDomains,
                DefaultPolicyOwnerSmtpAddress = _getDefaultPolicyOwnerSmtpAddress(),
                TokenId = _getTokenId(),
                Secret = _getSecret(),
                OrganizationPublicKey = _getOrganizationPublicKey(),
                ChilKatAssemblyFileNameOverride = _getChilKatAssemblyFileNameOverride(),
                DebugIncludeRecipientSmtpAddr = _getDebugIncludeRecipientSmtpAddr(),
                MigrationAcmHostName = _getMigrationAcmHostName(),
                MigrationVendor = _getMigrationVendor(),
                MigrationVendorVersion = _getMigrationVendorVersion(),
                MigrationUuId = _getMigrationUuId(),
                DebugOverrideSenderSmtpAddr = _getDebugOverrideSenderSmtpAddr(),
                EncryptedSearchKeyHexEncoded = encryptedSearchKeyHexEncoded
            };
        }
        /// <summary>
        /// Only the domains, the policy owner, the token ID and the secret are required. The first
        /// missing one throws, and all other settings may stay null.
        /// </summary>
        private void _validateParameters()
        {
            if (MigrationDomains == null || MigrationDomains.Count == 0)
            {
                throw new Exception(StringDecoder.GetString(-1446238181));
            }
            else if (string.IsNullOrEmpty(_getDefaultPolicyOwnerSmtpAddress()))
            {
                throw new Exception(StringDecoder.GetString(-1446238134));
            }
            else if (string.IsNullOrEmpty(_getTokenId()))
            {
                throw new Exception(StringDecoder.GetString(-1446238066));
            }
            else if (string.IsNullOrEmpty(_getSecret()))
            {
                throw new Exception(StringDecoder.GetString(-1446238040));
            }
        }
    }
}
