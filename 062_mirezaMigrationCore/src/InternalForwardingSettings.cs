/*
 * Forwarding-settings record that passes a null user id to InternalValueBase and gets a new GUID
 * Id for each instance.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalForwardingSettings : InternalValueBase, IBasicInternalItem
    {
        public InternalForwardingSettings(Configuration configuration) : base(configuration, null)
        {
            Id = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Reading gives an empty string, any assignment throws NotSupportedException, and the
        /// property carries NotPersistable.
        /// </summary>
        [NotPersistable]
        public string ExtraInfo
        {
            get { return string.Empty; }
            set { throw new System.NotSupportedException(); }
        }
    }
}
