using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace mireza.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The pattern is year-month-day, an underscore, then hour-minute-second on a 24-hour
        /// clock, with literal dashes; ParseExact throws on any other layout.
        /// </summary>
        public const string TimeFormat = "yyyy'-'MM'-'dd'_'HH'-'mm'-'ss";
        
        /// <summary>
        /// Writes one quoted CSV field plus a comma, doubling inner quotes, so a"b becomes "a""b",.
        /// Null text gives "", and the comma is written after the last field too.
        /// </summary>
        public static void AppendQuotedComma(this StringBuilder sb, string text)
        {
            sb.Append($"\"{text?.Replace("\"", "\"\"")}\",");
        }

        public static Guid GetGuidAttribute(this XElement element, string attributeName)
        {
            // The null-conditional sends a null element down the default path instead of throwing.
            if (element?.Attribute(attributeName) == null ||
                string.IsNullOrEmpty(element.Attribute(attributeName).Value))
            {
                return Guid.Empty;
            }

            var attribute = element.Attribute(attributeName);
            // new Guid throws FormatException when the attribute text is not a GUID.
            return attribute == null ? Guid.Empty : new Guid(attribute.Value);
        }

        public static DateTime GetDateTimeAttribute(this XElement element, string attributeName)
        {
            if (element?.Attribute(attributeName) == null ||
                string.IsNullOrEmpty(element.Attribute(attributeName).Value))
            {
                return DateTime.MinValue;
            }

            return DateTime.ParseExact(element.Attribute(attributeName).Value, TimeFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static string GetStringAttribute(this XElement element, string attributeName)
        {
            if (element?.Attribute(attributeName) == null ||
                string.IsNullOrEmpty(element.Attribute(attributeName).Value))
            {
                return string.Empty;
            }

            return element.Attribute(attributeName).Value;
        }

        public static bool GetBoolAttribute(this XElement element, string attributeName)
        {
            if (element?.Attribute(attributeName) == null ||
                string.IsNullOrEmpty(element.Attribute(attributeName).Value))
            {
                return false;
            }

            // bool.Parse accepts only true or false in any letter case, so "1" or "yes" throws.
            return bool.Parse(element.Attribute(attributeName).Value);
        }

        public static Version GetVersionAttribute(this XElement element, string attributeName)
        {
            if (element?.Attribute(attributeName) == null ||
                string.IsNullOrEmpty(element.Attribute(attributeName).Value))
            {
                return new Version(0, 0, 0, 0);
            }

            // new Version needs two to four numeric parts, so "1.2" parses but "1" throws.
            return new Version(element.Attribute(attributeName).Value);
        }

        public static Guid GetGuid(this XElement element, string name)
        {
            // A plain string name converts to an XName with no namespace, so a namespaced child is
            // not found and the default is returned; RemoveNs below strips namespaces so these
            // lookups match.
            if (element?.Element(name) == null || string.IsNullOrEmpty(element.Element(name).Value))
            {
                return Guid.Empty;
            }

            return new Guid(element.Element(name).Value);
        }

        public static DateTime GetDateTime(this XElement element, string name)
        {
            if (element?.Element(name) == null || string.IsNullOrEmpty(element.Element(name).Value))
            {
                return DateTime.MinValue;
            }

            return DateTime.ParseExact(element.Element(name).Value, TimeFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.None);
        }

        public static string GetString(this XElement element, string name)
        {
            if (element?.Element(name) == null || string.IsNullOrEmpty(element.Element(name).Value))
            {
                return string.Empty;
            }

            return element.Element(name).Value;
        }

        public static bool GetBool(this XElement element, string name)
        {
            if (element?.Element(name) == null || string.IsNullOrEmpty(element.Element(name).Value))
            {
                return false;
            }

            return bool.Parse(element.Element(name).Value);
        }

        public static Version GetVersion(this XElement element, string name)
        {
            if (element?.Element(name) == null || string.IsNullOrEmpty(element.Element(name).Value))
            {
                return new Version(0, 0, 0, 0);
            }

            return new Version(element.Element(name).Value);
        }

        /// <summary>
        /// Rebuilds the tree recursively with local names only. A leaf keeps its text, while a
        /// parent keeps only its child elements, so text mixed between children and any comments
        /// are dropped. Attributes other than namespace declarations are copied with their names
        /// unchanged, so a namespaced attribute keeps its namespace.
        /// </summary>
        public static XElement RemoveNs(this XElement element)
        {
            var name = (XName)element.Name.LocalName;
            var content = element.HasElements
                ? element.Elements().Select(s => s.RemoveNs())
                : (object)element.Value;

            var result = new XElement(name, content);

            result.ReplaceAttributes((from s in element.Attributes() where !s.IsNamespaceDeclaration select s));

            return result;
        }
    }
}
