/*
 * Holds what is needed to authenticate a Google service account: email, scopes, impersonated user
 * and signing material, plus a token cache, notifier and MaaS options. The configuration-based
 * constructor picks the signing material for either the export or the import side of a migration.
 * Platforms set to standard authentication get a certificate loaded from certificatePath; the
 * others get a private key read through GoogleJsonKeyHelper. The constructor does not set the
 * email, scopes or user; callers assign them through properties.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Cache;
using mireza.Migration.Core.ConfigSection;
using mireza.Migration.Core.MaaS;
using Google.GData.Client;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace mireza.Migration.Google.Auth
{
    /// <summary>
    /// Apart from Certificate, every value is a plain read-write property with no validation.
    /// </summary>
    public class ServiceAccountCredentialArguments
    {
        private string _serviceAccountEmail;
        private IEnumerable<string> _scopes;
        private string _userId;
        private X509Certificate2 _certificate;
        private OAuth2TokenObtained _notifier;
        private AuthenticationPlatformType _authPlatformType;
        private MaasSettings _maasSettings;
        private IGoogleAccessTokenCache _googleTokenHelper;
        private string _privateKey;
        private bool _isExport;
        private AdminPermissionType _adminPermissionType;

        public ServiceAccountCredentialArguments() { }

        /// <summary>
        /// isExport selects which configuration fields are consulted, the export ones when true and
        /// the import ones otherwise, and it is also stored in IsExport.
        /// </summary>
        public ServiceAccountCredentialArguments(Configuration configuration, string certificatePath, bool isExport = false)
        {
            IsExport = isExport;

            if (isExport)
            {
                // Export uses a certificate when Google Platform or Google Platform Full uses
                // standard authentication, or when one of the three Google Cloud Storage export
                // platforms does; any other combination falls through to the JSON key.
                if (
                    ( // Google Platform with "standard auth"
                        configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.Standard
                        && (configuration.MigrationPlatform == MigrationPlatformExport.GooglePlatform || configuration.MigrationPlatform == MigrationPlatformExport.GooglePlatformFull)
                    )
                    || (// Google Cloud Storage with "standard auth"
                        configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.Standard
                        && (configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage || configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorageOfflineCsv || configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorageFull)
                    ))
                {
                    // In deprovisioning mode a certificate is loaded only if
                    // MaasSettings.AuthBasedOnCertificate is set. Otherwise neither Certificate
                    // nor PrivateKey is assigned, and CertificateBasedGoogleAccessTokenRequester
                    // throws "No authentication" unless a key is assigned later.
                    if (!configuration.IsDeprovisioningMode ||
                        (configuration.IsDeprovisioningMode && configuration.MaasSettings.AuthBasedOnCertificate)
                        )
                    {
                        // The certificate is loaded with Exportable key storage, so its private
                        // key can be exported from it.
                        setCertificate(CertificateHelper.X509Certificate2(configuration, certificatePath, "<certificate-password>", System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable));
                    }
                }
                else
                {
                    PrivateKey = GoogleJsonKeyHelper.GetJsonPrivateKey(configuration, certificatePath);
                }
            }
            else
            {
                // The import side lists only one Cloud Storage platform in its certificate
                // condition, unlike the three on the export side.
                if ((configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.Standard
                    && (configuration.MigrationPlatformImport == MigrationPlatformImport.GooglePlatform || configuration.MigrationPlatformImport == MigrationPlatformImport.GooglePlatformFull)
                    )
                    || (configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.Standard
                     && configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage
                    ))
                {
                    if (!configuration.IsDeprovisioningMode ||
                        (configuration.IsDeprovisioningMode && configuration.MaasSettings.AuthBasedOnCertificate)
                        )
                    {
                        setCertificate(CertificateHelper.X509Certificate2(configuration, certificatePath, "<certificate-password>", System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable));
                    }
                }
                else
                {
                    PrivateKey = GoogleJsonKeyHelper.GetJsonPrivateKey(configuration, certificatePath);
                }
            }
        }

        public string ServiceAccountEmail
        {
            get => _serviceAccountEmail;
            set => _serviceAccountEmail = value;
        }

        public IEnumerable<string> Scopes
        {
            get => _scopes;
            set => _scopes = value;
        }

        public string UserId
        {
            get => _userId;
            set => _userId = value;
        }

        /// <summary>
        /// Certificate is read-only from outside; only the configuration constructor sets it,
        /// through setCertificate.
        /// </summary>
        public X509Certificate2 Certificate => _certificate;

        private void setCertificate(X509Certificate2 value)
        {
            _certificate = value;
        }


        public OAuth2TokenObtained Notifier
        {
            get => _notifier;
            set => _notifier = value;
        }

        public AuthenticationPlatformType AuthenticationPlatformType
        {
            get => _authPlatformType;
            set => _authPlatformType = value;
        }

        public MaasSettings MaasSettings
        {
            get => _maasSettings;
            set => _maasSettings = value;
        }

        public IGoogleAccessTokenCache GoogleTokenHelper
        {
            get => _googleTokenHelper;
            set => _googleTokenHelper = value;
        }

        public string PrivateKey
        {
            get => _privateKey;
            set => _privateKey = value;
        }

        public AdminPermissionType AdminPermissionType
        {
            get => _adminPermissionType;
            set => _adminPermissionType = value;
        }

        /// <summary>
        /// True, if a service account is used for exporting
        /// </summary>
        public bool IsExport
        {
            get => _isExport;
            set => _isExport = value;
        }
    }
}
