namespace mireza.Migration.Core
{
    /// <summary>
    /// A typed pair of strings. Neither Type nor Value is checked here, so both may be null.
    /// </summary>
    public class ContextData
    {
        private string _type;

        private string _value;

        public ContextData()
        {
            
        }

        /// <summary>
        /// typ of context data
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// value of context data
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
