/*
 * Signature value whose Value getter chooses between the raw stored value and an HTML variant,
 * depending on the configuration. For a Google Apps export going into an Exchange web-services
 * import, reading Value copies the raw value into HtmlSignature. It also sets AutoAddSignature to
 * "True" when that value is non-empty. Any Exchange web-services import then returns the raw
 * value, and otherwise a non-empty HtmlSignature takes priority.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSignature : InternalValueBase, IBasicInternalItem
    {
        private string htmlSignature = string.Empty;
        private string autoAddSignature = string.Empty;

        /// <summary>
        /// The user id passed to the base is null, and each new signature gets a fresh GUID string
        /// as its Id.
        /// </summary>
        public InternalSignature(Configuration configuration) : base(configuration, null)
        {
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Always reads as an empty string, and assigning to it throws NotSupportedException.
        /// </summary>
        [NotPersistable]
        public string ExtraInfo { get => string.Empty; set => throw new NotSupportedException(); }

        [LongText(true)]
        public override string Value
        {
            get
            {
                // Reading Value has side effects here, because it overwrites HtmlSignature and may
                // set AutoAddSignature.
                if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration && _configuration.IsExchangeWsImport())
                {
                    HtmlSignature = base.Value;
                    if (!string.IsNullOrEmpty(HtmlSignature))
                    {
                        AutoAddSignature = true.ToString();
                    }
                }

                if (_configuration.IsExchangeWsImport())
                {
                    return base.Value;
                }

                // If HtmlSignature is empty, Value falls back to the stored value, so reading
                // Value returns the stored value until HtmlSignature is set.
                if (string.IsNullOrEmpty(HtmlSignature))
                {
                    return base.Value;
                }
                return HtmlSignature;
            }
            set
            {
                base.Value = value;
            }
        }

        [LongText(true)]
        public string HtmlSignature { get => this.htmlSignature; set => this.htmlSignature = value; }

        public string AutoAddSignature { get => this.autoAddSignature; set => this.autoAddSignature = value; }
    }
}
