/*
 * Attribute for properties that records a name, a SettingsType, a description key and an
 * IgnoreProcessingInUpdateAdvSettings flag. All four are set once in the constructor and are read
 * through properties whose setters are private.
 */
namespace PoweredBy.Domain.ZenroVoApi.Attributes
{
    using System;
    using PoweredBy.Common.Enums;

    /// <summary>
    /// AllowMultiple lets one property carry several FileAttribute instances, so code that reads
    /// them must expect more than one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property , AllowMultiple = true)]
    public class FileAttribute  : Attribute
    {
        private string name;
        private SettingsType settingsType;
        private string descriptionKey;
        private bool ignoreProcessingInUpdateAdvSettings;

        /// <summary>
        /// The last parameter defaults to false, so the flag is set only where a usage passes true
        /// explicitly.
        /// </summary>
        public FileAttribute(string name, SettingsType settingsType, string descryptionKey, bool ignoreProcessingInUpdateAdvSettings = false)
        {
            this.Name = name;
            this.SettingsType = settingsType;
            this.DescriptionKey = descryptionKey;
            this.IgnoreProcessingInUpdateAdvSettings = ignoreProcessingInUpdateAdvSettings;
        }

        public string Name
        {
            get { return this.name; }
            private set { this.name = value; }
        }
        
        public SettingsType SettingsType
        {
            get { return this.settingsType; }
            private set { this.settingsType = value; }
        }

        public string DescriptionKey
        {
            get { return this.descriptionKey; }
            private set { this.descriptionKey = value; }
        }
        
        public bool IgnoreProcessingInUpdateAdvSettings
        {
            get { return this.ignoreProcessingInUpdateAdvSettings; }
            private set { this.ignoreProcessingInUpdateAdvSettings = value; }
        }
    }
}
