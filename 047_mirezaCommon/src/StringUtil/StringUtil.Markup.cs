using System.Collections.Specialized;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using HtmlAgilityPack;
using MimeKit.Utils;

namespace mireza.Common
{
    public static partial class StringUtil
    {
        private static readonly Regex TagRegex = new Regex(@"<[^>]*>", RegexOptions.Compiled);
        private static readonly Regex HtmlDocumentRegex = new Regex(@"<\s*(html|body|div|p|span|table|br|a)\b[^>]*>[\s\S]*<\s*/\s*\1\s*>|<\s*br\s*/?\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex BareHttpsLinkRegex = new Regex(@"(?<!(href|src)\s*=\s*[""']?)(?<![""'>=])\bhttps://[^\s<>""']+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// A reader over XML text that also accepts fragments.
        /// </summary>
        public static XmlReader GetReader(string xml)
        {
            var settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            return XmlReader.Create(new StringReader(xml ?? string.Empty), settings);
        }

        private static Regex ElementRegex(string elementName)
        {
            var name = Regex.Escape(elementName);
            return new Regex($@"<{name}(?:\s[^>]*)?(?:/>|>(?<inner>[\s\S]*?)</{name}\s*>)", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The text of the first element of that name (with its prefix, as "soap:Name"), entities
        /// decoded; an empty element gives an empty string, a missing one null.
        /// </summary>
        public static string GetElementValue(this string xml, string elementName)
        {
            var inner = GetElementXml(xml, elementName);
            if (inner == null)
            {
                return null;
            }

            if (inner.StartsWith("<![CDATA[", StringComparison.Ordinal) && inner.EndsWith("]]>", StringComparison.Ordinal))
            {
                return inner.Substring(9, inner.Length - 12);
            }

            return WebUtility.HtmlDecode(TagRegex.Replace(inner, string.Empty)).Trim();
        }

        /// <summary>
        /// The inner XML of the first element of that name, or null when there is none.
        /// </summary>
        public static string GetElementXml(this string xml, string elementName)
        {
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(elementName))
            {
                return null;
            }

            var match = ElementRegex(elementName).Match(xml);
            return match.Success ? match.Groups["inner"].Value : null;
        }

        /// <summary>
        /// The inner XML of every element of that name, in document order.
        /// </summary>
        public static List<string> GetElementXmlMultiple(this string xml, string elementName)
        {
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(elementName))
            {
                return new List<string>();
            }

            return ElementRegex(elementName).Matches(xml).Cast<Match>().Select(m => m.Groups["inner"].Value).ToList();
        }

        /// <summary>
        /// Blanks the content of an element for logging; the element is given as its start and end
        /// tag separated by a comma ("&lt;password&gt;,&lt;/password&gt;").
        /// </summary>
        public static string StripXmlElement(string xml, string startAndEndTag)
        {
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(startAndEndTag))
            {
                return xml;
            }

            var tags = startAndEndTag.Split(',');
            if (tags.Length != 2)
            {
                return xml;
            }

            return Regex.Replace(xml, Regex.Escape(tags[0]) + @"[\s\S]*?" + Regex.Escape(tags[1]), tags[0] + tags[1], RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Every character is allowed in XML 1.0 (surrogate pairs included).
        /// </summary>
        public static bool IsXmlCompatibleString(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            for (var i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                {
                    continue;
                }

                if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    i++;
                    continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Drops the characters XML 1.0 does not allow.
        /// </summary>
        public static string RemoveInvalidXmlChars(this string text)
        {
            if (string.IsNullOrEmpty(text) || IsXmlCompatibleString(text))
            {
                return text;
            }

            var builder = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                {
                    builder.Append(text[i]);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    builder.Append(text[i]).Append(text[i + 1]);
                    i++;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Escapes &amp;, &lt;, &gt;, " and ' for XML text.
        /// </summary>
        public static string ReplaceXmlEntities(this string text)
        {
            return text == null ? null : SecurityElement.Escape(text);
        }

        public static string StringEncodeHTMLBrackets(string text)
        {
            return text?.Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// The text without tags, entities decoded.
        /// </summary>
        public static string StripHtml(this string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            return WebUtility.HtmlDecode(TagRegex.Replace(html, string.Empty)).Trim();
        }

        /// <summary>
        /// The visible text of an HTML document (scripts and styles dropped, entities decoded).
        /// With keepLineBreaks, block ends and &lt;br&gt; become line breaks; otherwise all white
        /// space runs become one space.
        /// </summary>
        public static string StripHtmlAgility(this string html, bool keepLineBreaks = false)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            var document = new HtmlDocument();
            document.LoadHtml(html);
            foreach (var node in document.DocumentNode.Descendants().Where(n => n.Name == "script" || n.Name == "style").ToList())
            {
                node.Remove();
            }

            if (keepLineBreaks)
            {
                foreach (var node in document.DocumentNode.Descendants()
                             .Where(n => n.Name == "br" || n.Name == "p" || n.Name == "div" || n.Name == "li" || n.Name == "tr").ToList())
                {
                    node.ParentNode.InsertAfter(document.CreateTextNode("\n"), node);
                }
            }

            var text = WebUtility.HtmlDecode(document.DocumentNode.InnerText);
            if (keepLineBreaks)
            {
                var lines = text.Replace("\r", string.Empty).Split('\n').Select(l => Regex.Replace(l, @"[ \t\f\v]+", " ").Trim());
                return Regex.Replace(string.Join(Environment.NewLine, lines), @"(\r\n){3,}", Environment.NewLine + Environment.NewLine).Trim();
            }

            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>
        /// The text holds HTML markup: an opening tag with its closing tag (or a line break tag).
        /// </summary>
        public static bool ContainsOpeningAndClosingHtmlTags(string text)
        {
            return !string.IsNullOrEmpty(text) && HtmlDocumentRegex.IsMatch(text);
        }

        /// <summary>
        /// Bare https links in the text become anchors (&lt;a href="url"&gt;url&lt;/a&gt;); links
        /// already in an href or src stay as they are.
        /// </summary>
        public static string NormalizeHttpsLinksWithHyperlinkElement(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            return BareHttpsLinkRegex.Replace(html, m =>
            {
                var before = html.Substring(0, m.Index);
                var lastOpen = before.LastIndexOf("<a", StringComparison.OrdinalIgnoreCase);
                var lastClose = before.LastIndexOf("</a", StringComparison.OrdinalIgnoreCase);
                if (lastOpen > lastClose)
                {
                    return m.Value;
                }

                return $"<a href=\"{m.Value}\">{m.Value}</a>";
            });
        }

        /// <summary>
        /// Puts the insert at the end of the body (before &lt;/body&gt;), or at the end when the
        /// HTML has no body tag.
        /// </summary>
        public static string ModifyHtmlBody(string htmlBody, StringBuilder insert)
        {
            var addition = insert?.ToString() ?? string.Empty;
            if (string.IsNullOrEmpty(htmlBody))
            {
                return addition;
            }

            var end = htmlBody.LastIndexOf("</body", StringComparison.OrdinalIgnoreCase);
            return end < 0 ? htmlBody + addition : htmlBody.Insert(end, addition);
        }

        /// <summary>
        /// The HTML of an RTF body: RTF that encapsulates HTML (\fromhtml) gives back that HTML;
        /// plain RTF gives its text inside a minimal HTML document.
        /// </summary>
        public static string GetHtmlBodyFromRtf(byte[] rtf)
        {
            return rtf == null ? null : GetHtmlBodyFromRtf(Encoding.Default.GetString(rtf));
        }

        public static string GetHtmlBodyFromRtf(string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
            {
                return rtf;
            }

            var fromHtml = rtf.IndexOf(@"\fromhtml", StringComparison.Ordinal) >= 0;
            var html = new StringBuilder();
            var text = new StringBuilder();
            var depth = 0;
            var htmlTagDepth = -1;
            var skipDepth = -1;
            var htmlRtfOff = false;
            for (var i = 0; i < rtf.Length; i++)
            {
                var c = rtf[i];
                if (c == '{')
                {
                    depth++;
                    if (string.CompareOrdinal(rtf, i, @"{\*\htmltag", 0, 11) == 0)
                    {
                        // {\*\htmltagN ...}: the HTML of the original message.
                        htmlTagDepth = depth;
                        i += 10;
                        while (i + 1 < rtf.Length && char.IsDigit(rtf[i + 1])) i++;
                        if (i + 1 < rtf.Length && rtf[i + 1] == ' ') i++;
                    }
                    else if (skipDepth < 0 && i + 2 < rtf.Length && rtf[i + 1] == '\\' && (rtf[i + 2] == '*'
                                 || StartsAt(rtf, i, @"{\fonttbl")
                                 || StartsAt(rtf, i, @"{\colortbl")
                                 || StartsAt(rtf, i, @"{\stylesheet")
                                 || StartsAt(rtf, i, @"{\info")
                                 || StartsAt(rtf, i, @"{\pict")))
                    {
                        skipDepth = depth;
                    }

                    continue;
                }

                if (c == '}')
                {
                    if (depth == htmlTagDepth) htmlTagDepth = -1;
                    if (depth == skipDepth) skipDepth = -1;
                    depth--;
                    continue;
                }

                var inHtmlTag = htmlTagDepth > 0;
                if (skipDepth > 0 && !inHtmlTag)
                {
                    continue;
                }

                if (c == '\\' && i + 1 < rtf.Length)
                {
                    var next = rtf[i + 1];
                    if (next == '\\' || next == '{' || next == '}')
                    {
                        Append(next.ToString());
                        i++;
                        continue;
                    }

                    if (next == '\'' && i + 3 < rtf.Length)
                    {
                        if (byte.TryParse(rtf.Substring(i + 2, 2), System.Globalization.NumberStyles.HexNumber, null, out var b))
                        {
                            Append(Encoding.Default.GetString(new[] { b }));
                        }

                        i += 3;
                        continue;
                    }

                    var j = i + 1;
                    while (j < rtf.Length && char.IsLetter(rtf[j])) j++;
                    var word = rtf.Substring(i + 1, j - i - 1);
                    var numberStart = j;
                    if (j < rtf.Length && (rtf[j] == '-' || char.IsDigit(rtf[j])))
                    {
                        j++;
                        while (j < rtf.Length && char.IsDigit(rtf[j])) j++;
                    }

                    var number = rtf.Substring(numberStart, j - numberStart);
                    if (j < rtf.Length && rtf[j] == ' ') j++;
                    i = j - 1;

                    switch (word)
                    {
                        case "htmlrtf":
                            htmlRtfOff = number != "0";
                            break;
                        case "par":
                        case "line":
                            Append(inHtmlTag ? string.Empty : "\n");
                            break;
                        case "tab":
                            Append("\t");
                            break;
                        case "u":
                            if (int.TryParse(number, out var code))
                            {
                                Append(((char)(code < 0 ? code + 65536 : code)).ToString());
                                if (i + 1 < rtf.Length && rtf[i + 1] == '?') i++;
                            }

                            break;
                    }

                    continue;
                }

                if (c == '\r' || c == '\n')
                {
                    continue;
                }

                Append(c.ToString());

                void Append(string s)
                {
                    if (inHtmlTag || !htmlRtfOff)
                    {
                        html.Append(s);
                    }

                    if (!inHtmlTag)
                    {
                        text.Append(s);
                    }
                }
            }

            if (fromHtml && html.Length > 0)
            {
                return html.ToString();
            }

            var encoded = WebUtility.HtmlEncode(text.ToString().Trim()).Replace("\n", "<br>\r\n");
            return "<html><body>" + encoded + "</body></html>";
        }

        private static bool StartsAt(string text, int index, string value)
        {
            return string.CompareOrdinal(text, index, value, 0, value.Length) == 0;
        }

        /// <summary>
        /// Message headers ("Name: value" lines, folded lines joined) as a collection keeping every
        /// value; decodeValues decodes RFC 2047 encoded words.
        /// </summary>
        public static NameValueCollection GetMessageHeaderCollection(string headers, bool decodeValues)
        {
            var collection = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (var header in ParseHeaders(headers))
            {
                collection.Add(header.Key, decodeValues ? Rfc2047.DecodeText(Encoding.UTF8.GetBytes(header.Value)) : header.Value);
            }

            return collection;
        }

        /// <summary>
        /// The headers by name (not case sensitive); a name given twice keeps its first value.
        /// </summary>
        public static Dictionary<string, string> GetMessageHeaderList(string headers)
        {
            var list = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in ParseHeaders(headers))
            {
                if (!list.ContainsKey(header.Key))
                {
                    list.Add(header.Key, header.Value);
                }
            }

            return list;
        }

        /// <summary>
        /// The headers with every value, encoded words decoded.
        /// </summary>
        public static NameValueCollection GetMessageHeaderList2(string headers)
        {
            return GetMessageHeaderCollection(headers, true);
        }

        private static IEnumerable<KeyValuePair<string, string>> ParseHeaders(string headers)
        {
            if (string.IsNullOrEmpty(headers))
            {
                yield break;
            }

            string name = null;
            var value = new StringBuilder();
            foreach (var rawLine in headers.Replace("\r\n", "\n").Split('\n'))
            {
                if (rawLine.Length == 0)
                {
                    break;
                }

                if ((rawLine[0] == ' ' || rawLine[0] == '\t') && name != null)
                {
                    value.Append(' ').Append(rawLine.Trim());
                    continue;
                }

                if (name != null)
                {
                    yield return new KeyValuePair<string, string>(name, value.ToString());
                }

                var colon = rawLine.IndexOf(':');
                if (colon <= 0)
                {
                    name = null;
                    value.Clear();
                    continue;
                }

                name = rawLine.Substring(0, colon).Trim();
                value.Clear().Append(rawLine.Substring(colon + 1).Trim());
            }

            if (name != null)
            {
                yield return new KeyValuePair<string, string>(name, value.ToString());
            }
        }
    }
}
