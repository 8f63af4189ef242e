using System.Xml.Serialization;

namespace PoweredBy.BA.Utilities
{
    /// <summary>
    /// Bundle-level attributes read through XML serialization.
    /// </summary>
    public class BundleAttributes
    {
        /// <summary>
        /// Gets or sets the bundle display name.
        /// </summary>
        /// <value>The bundle display name.</value>
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
    }
}
