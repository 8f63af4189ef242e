using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels
{
	/// <summary>
	/// Settings entered to use a Scalix server as the migration source. ServerAddress accepts an
	/// optional http or https prefix with an optional "://", then a lowercase host name or a dotted
	/// four-part number, then an optional port of one to five digits. The host part allows only
	/// lowercase letters, so an address typed with capitals fails the pattern. ServerAddress,
	/// ServerNames, Username, Password and TestUserName are all required, and TestUserName must
	/// also match an email-address pattern. AdvancedSettings carries no attributes and is typed by
	/// the IConfigurationModel interface.
	/// </summary>
	public class ScalixSettingsExportModel : IConfigurationModel<ScalixSettingsExportAdvancedModel>
	{
		/// <summary>
		/// Gets or sets the name or ip of the server.
		/// </summary>
		/// <value>
		/// The name of the server.
		/// </value>
		[LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\://)?(([a-z0-9\-\.]+)|(\d{1,3}.\d{1,3}.\d{1,3}.\d{1,3}))(:[0-9]{1,5})?$")]
        [LocalizedRequired]
        [Localization("Configuration.Export_Scalix_ServerAddress_Name", "Configuration.Export_Scalix_ServerAddress_Description")]
		[SettingsSection("ServerDetails")]
		public string ServerAddress { get; set; }
		
		/// <summary>
		/// Gets or sets the name of the server.
		/// </summary>
		/// <value>
		/// The name of the server.
		/// </value>
		[Localization("Configuration.Export_Scalix_ServerNames_Name", "Configuration.Export_Scalix_ServerNames_Description")]
        [LocalizedRequired]
        [SettingsSection("ServerDetails")]
		public string ServerNames { get; set; }

		/// <summary>
		/// Gets or sets the name of the user.
		/// </summary>
		/// <value>
		/// The name of the user.
		/// </value>
		[Localization("Configuration.Export_Scalix_Username_Name", "Configuration.Export_Scalix_Username_Description")]
        [LocalizedRequired]
        [SettingsSection("ServerDetails")]
		public string Username { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		[Localization("Configuration.Export_Scalix_Password_Name", "Configuration.Export_Scalix_Password_Description")]
        [LocalizedRequired]
        [SettingsSection("ServerDetails")]
        public string Password { get; set; }

		/// <summary>
		/// Gets or sets the name of the test user.
		/// </summary>
		/// <value>
		/// The name of the test user.
		/// </value>
		[Localization("Configuration.Export_Scalix_TestUserName_Name", "Configuration.Export_Scalix_TestUserName_Description")]
		[LocalizedRegularExpression(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-z0-9])?\.)+[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])$")]
        [LocalizedRequired]
		[SettingsSection("TestSettings")]
        public string TestUserName { get; set; }

		/// <summary>
		/// Gets or sets the advanced settings.
		/// </summary>
		/// <value>
		/// The advanced settings.
		/// </value>
		public ScalixSettingsExportAdvancedModel AdvancedSettings { get; set; }

	}
}
