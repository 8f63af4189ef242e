namespace mireza.Migration.Core
{
    /// <summary>
    /// A class that has a key-value pair.
    /// </summary>
    public class InternalValueBase : InternalBase
    {
        /// <summary>
        /// Defaults to empty so unset values read as "" rather than null.
        /// </summary>
        private string _value = string.Empty;

        /// <summary>
        /// Store the instance.
        /// </summary>
        public InternalValueBase(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        /// <summary>
        /// The stored value.
        /// </summary>
        public virtual string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
