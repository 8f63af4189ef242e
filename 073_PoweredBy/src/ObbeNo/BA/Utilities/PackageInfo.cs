using System.Xml.Serialization;

namespace PoweredBy.BA.Utilities
{
    /// <summary>
    /// Package metadata mapped from XML attributes. Id comes from the "Package" attribute.
    /// </summary>
    public class PackageInfo
    {
        /// <summary>
        /// Gets or sets the package id.
        /// </summary>
        /// <value>The package id.</value>
        [XmlAttribute("Package")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the packge display name.
        /// </summary>
        /// <value>The packge display name.</value>
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the package description.
        /// </summary>
        /// <value>The packge description.</value>
        [XmlAttribute("Description")]
        public string Description { get; set; }

    }
}
