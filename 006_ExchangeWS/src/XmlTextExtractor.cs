/*
 * Turns a string into plain text. If it parses as XML, the inner text of all subtitle, then title,
 * then text elements is joined, each prefixed by a space; otherwise the input is passed through
 * unchanged.
 */
using System;
using System.Text;
using System.Xml;
using NLog;

sealed class XmlTextExtractor
{
    internal static Logger logger = LogManager.GetLogger("XmlTextExtractor");

    public static void ExtractText(string xml, ref string text)
    {
        try
        {
            // IsXml parses once to test, then the document is parsed again. Null or empty input
            // takes the pass-through branch.
            if (IsXml(xml))
            {
                XmlDocument document = new XmlDocument { XmlResolver = null };
                document.LoadXml(xml);
                XmlNodeList titleNodes = document.GetElementsByTagName("title");
                XmlNodeList subtitleNodes = document.GetElementsByTagName("subtitle");
                XmlNodeList textNodes = document.GetElementsByTagName("text");

                StringBuilder builder = new StringBuilder();
                // Order is subtitle, title, text regardless of document order; for example
                // <a><title>A</title><subtitle>S</subtitle></a> gives " S A".
                AppendInnerText(builder, subtitleNodes);
                AppendInnerText(builder, titleNodes);
                AppendInnerText(builder, textNodes);
                text = builder.ToString();
            }
            else
            {
                text = xml;
            }
        }
        catch (Exception ex)
        {
            // On failure, text keeps the caller's value.
            logger.Warn(ex, "Could not extract text from xml: " + ex.Message);
        }
    }

    private static void AppendInnerText(StringBuilder builder, XmlNodeList nodes)
    {
        foreach (XmlNode node in nodes)
        {
            // Empty elements add nothing, not even the space.
            if (node.InnerText.Length > 0)
            {
                builder.Append(" " + node.InnerText);
            }
        }
    }

    private static bool IsXml(string xml)
    {
        try
        {
            if (!string.IsNullOrEmpty(xml))
            {
                new XmlDocument { XmlResolver = null }.LoadXml(xml);
                return true;
            }
            return false;
        }
        catch (XmlException)
        {
            return false;
        }
    }
}
