/*
 * Turns an Atom entry into XML text by saving it to a memory stream and reading it back.
 */
using Google.GData.Client;
using System.IO;

namespace mireza.Migration.Google
{    
    internal class XmlUtils
    {
        public XmlUtils()
        {
        }

        public static string GetEntryXml(AtomEntry entry)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                entry.SaveToXml(stream);
                // Saving leaves the position at the end, so without rewinding ReadToEnd reads
                // nothing.
                stream.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
