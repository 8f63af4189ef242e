namespace mireza.Migration.Core
{
    /// <summary>
    /// Representing an Event that is adjacent to an user.
    /// </summary>
    public class ICalEvent
    {
        /// <summary>
        /// The raw event text is stored and returned exactly as given, with no parsing.
        /// </summary>
        private string _content;
        /// <summary>
        /// Gets or sets the content of the event
        /// </summary>
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
            }
        }
    }
}
