/*
 * XML serialization shape for the WiX bootstrapper application data. The root maps to
 * BootstrapperApplicationData in the WiX 2010 namespace, WixBundleProperties fills
 * BundleAttributes, and each WixPackageProperties element becomes one entry in Packages.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace PoweredBy.BA.Utilities
{
    [XmlRoot("BootstrapperApplicationData", IsNullable = false, Namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData")]
    public class BundleInfo
    {
        private Collection<PackageInfo> _packages;

        [XmlElement("WixBundleProperties")]
        public BundleAttributes BundleAttributes
        {
            get;
            set;
        }

        /// <summary>
        /// Get-only, so XmlSerializer adds the deserialized packages to the collection created in
        /// the constructor.
        /// </summary>
        [XmlElement("WixPackageProperties")]
        public Collection<PackageInfo> Packages
        {
            get
            {
                return _packages;
            }
        }

        public BundleInfo()
        {
            _packages = new Collection<PackageInfo>();
        }
    }
}
