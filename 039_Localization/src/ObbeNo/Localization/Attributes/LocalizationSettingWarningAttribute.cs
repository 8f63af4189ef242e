/*
 * Localization attribute that also stores a setting-warning key next to the name and description
 * keys. The warning key is kept as given and never looked up here.
 */
using PoweredBy.Localization;

namespace PoweredBy.Localization.Attributes
{
    public class LocalizationSettingWarningAttribute : LocalizationAttribute
    {

        public LocalizationSettingWarningAttribute(string nameKey, string descriptionKey, string settingWarningKey) : base(nameKey, descriptionKey)
        {
            this.SetSettingWarningKey(settingWarningKey);
		}

		public string SettingWarningKey { get; private set; }
		private void SetSettingWarningKey(string value) => this.SettingWarningKey = value;
	}
}
