/// <summary>
/// Serializes an Atom entry to XML in a memory stream, rewinds the stream, then reads it all back
/// as one string.
/// </summary>
internal sealed class AtomEntryXmlWriter
{
    public static string ToXmlString(Google.GData.Client.AtomEntry gContact)
    {
        using (var stream = new System.IO.MemoryStream())
        {
            gContact.SaveToXml(stream);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            using (var reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
