/*
 * Base entity that adds one string Value, which is empty by default. Value is virtual, so
 * subclasses such as InternalSignature can change what reading it returns.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalValueBase : InternalBase
    {
        public InternalValueBase(Configuration configuration, string userId) : base(configuration, userId)
        {

        }

        private string _value = string.Empty;
        public virtual string Value { get => this._value; set => this._value = value; }
    }
}
