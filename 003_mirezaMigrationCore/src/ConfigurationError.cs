/*
 * Simple data holder that pairs an error message with the configuration section it belongs to;
 * ConfigurationValidater fills one in for each missing value.
 */
namespace mireza.Migration.Core
{
    public class ConfigurationError
    {
        private string _message;

        private ConfigurationErrorSection _section;

        public ConfigurationError()
        {
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public ConfigurationErrorSection Section
        {
            get { return _section; }
            set { _section = value; }
        }
    }
}
