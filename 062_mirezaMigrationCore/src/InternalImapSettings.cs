/*
 * IMAP-settings record that passes a null user id to InternalValueBase and gets a new GUID Id for
 * each instance.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    public class InternalImapSettings : InternalValueBase, IBasicInternalItem
    {

        public InternalImapSettings(Configuration configuration) : base(configuration, null)
        {
            Id = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Reading gives an empty string, assigning throws NotSupportedException, and the property
        /// carries NotPersistable.
        /// </summary>
        [NotPersistable]
        public string ExtraInfo
        {
            get { return string.Empty; }
            set { throw new NotSupportedException(); }
        }
    }
}
