/*
 * Converts XML attribute text to typed values. GetValue finds an attribute by name and converts
 * its trimmed text using the invariant culture, unwrapping nullable target types. GetValueWithId
 * removes an "id:" prefix before converting, and GetDateValueWithId builds on it to produce a UTC
 * date. Missing or empty attributes give the type's default value, except for dates, which fall
 * back to the current time.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace mireza.Migration.ExchangeWS
{
    public class XmlParsing
    {
        public static T GetValue<T>(System.Collections.Generic.IEnumerable<XAttribute> attributes, string name)
        {
            // The string name converts implicitly to an XName with no namespace, so only
            // attributes without a namespace match.
            var attrib = attributes.FirstOrDefault(d => d.Name == name);
            if (attrib != null)
            {
                return GetValue<T>(attrib);
            }
            return default(T);
        }

        public static T GetValue<T>(XAttribute attrib)
        {
            T value = default(T);
            var type = typeof(T);

            if (attrib != null && !string.IsNullOrEmpty(attrib.Value))
            {

                // Convert.ChangeType cannot target Nullable<T>, so an int? target is converted as
                // int; "42" gives 42, which is then boxed back into int?.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var nc = new NullableConverter(type);
                    type = nc.UnderlyingType;
                }

                // Conversion uses the invariant culture; text that does not parse throws
                // FormatException.
                value = (T)Convert.ChangeType(attrib.Value.Trim(), type, CultureInfo.InvariantCulture);
            }
            return value;
        }

        public static T GetValueWithId<T>(System.Collections.Generic.IEnumerable<XAttribute> attributes, string name, string id)
        {
            T value = default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            var attrValue = GetValue<string>(attributes, name);
            if (!string.IsNullOrEmpty(attrValue))
            {
                // With id "D", the value "D:5" splits into ["5"] and gives 5. "A D:5" splits into
                // ["A ", "5"], and the second part, "5", is used. A value without the prefix is
                // converted whole.
                var split = attrValue.Split(new string[] { id + ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (1 == split.Length)
                {
                    value = (T)Convert.ChangeType(split[0].Trim(), type, CultureInfo.InvariantCulture);
                }
                else if (1 < split.Length)
                {
                    value = (T)Convert.ChangeType(split[1].Trim(), type, CultureInfo.InvariantCulture);
                }
            }
            return value;
        }

        public static DateTime GetDateValueWithId(System.Collections.Generic.IEnumerable<XAttribute> attributes, string name, string id)
        {
            // Falls back to the current UTC time, not a fixed value, when the attribute is missing
            // or empty.
            DateTime date = DateTime.UtcNow;
            var attrValue = GetValueWithId<string>(attributes, name, id);
            if (!string.IsNullOrEmpty(attrValue))
            {
                // DateTime.Parse uses the current culture here, unlike the invariant conversions
                // above; text without a time zone is read as local time and then converted to UTC.
                date = DateTime.Parse(attrValue).ToUniversalTime();
            }
            return date;
        }
    }
}
