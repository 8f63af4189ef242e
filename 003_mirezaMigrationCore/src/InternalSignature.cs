/*
 * Keeps a signature whose Value getter depends on the configuration and can update the other two
 * properties. For a Microsoft-platform Exchange WS import, reading Value copies the stored value
 * into HtmlSignature. It also sets AutoAddSignature to "True" when that copy is not empty.
 * Otherwise an Exchange WS import returns the stored value as it is. Every other import returns
 * HtmlSignature, or the stored value when HtmlSignature is empty.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSignature : InternalValueBase, IBasicInternalItem
    {
        private string _htmlSignature = string.Empty;

        private string _autoAddSignature = string.Empty;

        public InternalSignature(Configuration configuration) : base(configuration, null)
        {
            // Each new signature gets a fresh random GUID as its id.
            _id = Guid.NewGuid().ToString();
        }

        [NotPersistable]
        public String ExtraInfo { get { return string.Empty; } set {} }
        [LongText(true)]
        public override string Value
        {
            get
            {
                // This branch writes state, so HtmlSignature and AutoAddSignature are only filled
                // after Value has been read at least once. For example, a stored value of
                // "<p>Hi</p>" leaves both properties set. An empty stored value leaves
                // AutoAddSignature as it was.
                if (((_configuration.MigrationPlatform == MigrationPlatform.Microsoft && _configuration.IsExchangeWsImport())))
                {
                    HtmlSignature = base.Value;
                    if (!string.IsNullOrEmpty(HtmlSignature)) {
                        AutoAddSignature = bool.TrueString;
                    }
                }

                if (_configuration.IsExchangeWsImport())
                {
                    return base.Value;
                }
                // Outside Exchange WS imports, a non-empty HtmlSignature takes precedence over the
                // stored value.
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
        public string HtmlSignature
        {
            get { return _htmlSignature; }
            set
            {
                _htmlSignature = value;
            }
        }

        public string AutoAddSignature
        {
            get { return _autoAddSignature; }
            set
            {
                _autoAddSignature = value;
            }
        }
    }
}
