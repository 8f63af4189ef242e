using System.Xml;

namespace mireza.Migration.Core
{
    /// <summary>
    /// The configuration file (GAMConfiguration): read with ReadAttributes, which goes on to every
    /// setting element and the users, and written with WriteConfig.
    /// </summary>
    public partial class Configuration
    {
        private void ReadXml(XmlReader reader)
        {
            ReadAttributes(reader);
        }

        private void WriteXml(XmlWriter writer)
        {
            WriteConfig(writer);
        }
    }
}
