/*
 * Reads BootstrapperApplicationData.xml from the directory of the executing assembly and
 * deserializes it into a BundleInfo. A missing file or malformed XML reaches the caller as an
 * exception.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace PoweredBy.BA.Utilities
{
    public class BundleInfoLoader
    {
        public static BundleInfo Load()
        {
            string manifestFile = "BootstrapperApplicationData.xml";
            string fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), manifestFile);

            XmlSerializer serializer = new XmlSerializer(typeof(BundleInfo));
            // FileMode.Open requires the file to exist; the stream is closed once the result is
            // returned.
            using (FileStream fs = new FileStream(fullPath, FileMode.Open))
            {
                XmlReader xmlReader = XmlReader.Create(fs);
                return (BundleInfo)serializer.Deserialize(xmlReader);
            }
        }
    }
}
