/*
 * Attribute for properties and fields that stores a name key and a description key. Its display
 * name is looked up through Localizer on each read, so Localizer.Init must have run before any
 * DisplayName is read.
 */
using PoweredBy.Localization;
using System;
using System.ComponentModel;

namespace PoweredBy.Localization.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class LocalizationAttribute : DisplayNameAttribute
    {

        /// <summary>
        /// The single key serves as both the name key and the description key.
        /// </summary>
        public LocalizationAttribute(string nameKey) : this(nameKey, nameKey) 
        {
		}


		public LocalizationAttribute(string name, string description)
        {
            this.SetNameKey(name);
            this.SetDescriptionKey(description);
		}


        public string NameKey { get; private set; }
        private void SetNameKey(string value) => this.NameKey = value;

		public string DescriptionKey {  get; private set; }
        private void SetDescriptionKey(string value) => this.DescriptionKey = value;

		public override string DisplayName
        {
            get
            {
                // A null or empty lookup result falls back to the raw key, so an untranslated key
                // Title still displays as Title.
                string value = Localizer.Get(this.NameKey);
                if (string.IsNullOrEmpty(value))
                {
                    return this.NameKey;
                }
                return value;
            }
        }

    }
}
