/*
 * Holds the settings for importing into a Google domain, each tied to a ConfigurationMap key
 * string. They cover domain and account names, a service account email, two uploadable key-file
 * paths, the import platform and the authentication method.
 */
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using mireza.Migration.Core;
using PoweredBy.Common.Enums;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class GoogleAppsImport
	{
		[ConfigurationMap("GMailDomain")]
		public string DomainName { set; get; }

		[ConfigurationMap("GMailAdminName")]
		public string AdminUsername { set; get; }

		[ConfigurationMap("GMailTestName")]
		public string TestUsername { set; get; }

		[ConfigurationMap("ImportGoogleServiceAccountEmail")]
		public string ServiceAccountEmailAddress { set; get; }

		/// <summary>
		/// PrivateKeyPath and JsonKeyPath both carry a FileUploader File attribute with their own
		/// key and description, and nothing in this class decides which one is used.
		/// </summary>
		[ConfigurationMap("ImportGoogleCertificatePath")]
		[File("ImportGoogleCertificatePath", SettingsType.FileUploader, "Configuration.Import_GoogleApps_PrivateKeyPath_Description_API", false)]
		public string PrivateKeyPath { set; get; }

		[ConfigurationMap("ImportGoogleJsonPath")]
		[File("ImportGoogleJsonPath", SettingsType.FileUploader, "Configuration.Import_GoogleApps_JsonKeyPath_Description_API", false)]
		public string JsonKeyPath { set; get; }

		[ConfigurationMap("MigrationPlatformImport")]
		public MigrationPlatformImport MigrationPlatform { set; get; }

		[ConfigurationMap("GoogleImportAuthenticationMethod")]
		public mireza.Migration.Core.GoogleAuthenticationMethod GoogleAuthenticationMethod { set; get; }
	}
}
