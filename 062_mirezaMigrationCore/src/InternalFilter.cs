/*
 * Filter record built on InternalValueBase with a null user id and a new GUID as Id for each
 * instance. It carries a free-form ExtraInfo string that, unlike the forwarding and IMAP settings
 * types, can be assigned and read back.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalFilter : InternalValueBase, IBasicInternalItem
    {
        private string _extraInfo;

        public InternalFilter(Configuration configuration) : base(configuration, null)
        {
            Id = System.Guid.NewGuid().ToString();
        }

        public string ExtraInfo
        {
            get { return _extraInfo; }
            set { _extraInfo = value; }
        }
    }
}
