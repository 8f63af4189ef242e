/*
 * Static entry point for localized text. Init stores one provider shared by every caller, each
 * lookup forwards to it, and the area helpers put a fixed prefix before the key. Lookups before
 * Init throw NullReferenceException, and a later Init replaces the provider for all callers.
 */
using System;

namespace PoweredBy.Localization
{
    public static class Localizer
    {
        private static ILocalizationProvider localizationProvider;

		public static void Init(ILocalizationProvider localizationProvider)
		{
			Localizer.localizationProvider = localizationProvider;
		}

		public static string Get(string key) => localizationProvider.Get(key);
		/// <summary>
		/// Area lookups add a fixed prefix to the key. For example, ConfigurationGet("Title") looks
		/// up "ObbeNo_Configuration_LocTable__Title".
		/// </summary>
		public static string ConfigurationGet(string key) => Localizer.Get($"ObbeNo_Configuration_LocTable__{key}");
		public static string ConfigurationGet(string key, params object[] args)
		{
			Localizer.ConfigurationGet(key);
			// The looked-up text is used as the format string. Placeholders beyond the supplied
			// args throw FormatException, and a null lookup result makes String.Format throw.
			return String.Format(Localizer.ConfigurationGet(key), args);
		}
		/// <summary>
		/// For example, CommonGet("Save") looks up ObbeNo_Common_LocTable__Save.
		/// </summary>
		public static string CommonGet(string key) => Localizer.Get($"ObbeNo_Common_LocTable__{key}");
		public static string ValidationGet(string key) => Localizer.Get($"ObbeNo_Validation_LocTable__{key}");
		public static string UsersGet(string key) => Localizer.Get($"ObbeNo_Users_LocTable__{key}");
		public static string LicenseGet(string key) => Localizer.Get($"ObbeNo_License_LocTable__{key}");
		public static string AuditGet(string key) => Localizer.Get($"ObbeNo_Audit_LocTable__{key}");
	}
}
