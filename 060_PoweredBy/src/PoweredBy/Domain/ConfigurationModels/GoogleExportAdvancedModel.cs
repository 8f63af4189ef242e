namespace PoweredBy.Domain.ConfigurationModels
{
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    /// <summary>
    /// Export options for chat messages.
    /// </summary>
    public class GoogleExportAdvancedModel
    {
        private bool migrateChats;
        private string chatsLabel;

        public GoogleExportAdvancedModel()
        {
        }

        [Localization("Configuration.Export_Google_MigrateChats_Name", "Configuration.Export_Google_MigrateChats_Description")]
        [SettingsSection("ChatOptions")]
        public bool MigrateChats
        {
            get
            {
                return this.migrateChats;
            }

            set
            {
                this.migrateChats = value;
            }
        }

        /// <summary>
        /// The character class rejects common punctuation, including '.', '/', '@' and both
        /// quote characters.
        /// A null value is not checked by the pattern, so the label is optional.
        /// </summary>
        [Localization("Configuration.Export_Google_ChatsLabel_Name", "Configuration.Export_Google_ChatsLabel_Description")]
        [SettingsSection("ChatOptions")]
        [LocalizedRegularExpression("^[^!~`@#$%\\^&*()+={}\\[\\]|:;\"'<>.?\\/.]+$")]
        public string ChatsLabel
        {
            get
            {
                return this.chatsLabel;
            }

            set
            {
                this.chatsLabel = value;
            }
        }
    }
}
