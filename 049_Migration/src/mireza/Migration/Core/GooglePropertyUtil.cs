/*
 * Stores a long string across several private Drive properties and reassembles it.
 * CreateSplitProperties writes the first chunk under the plain key and later chunks under key_2,
 * key_3 and so on. GetSplitPropertyValue reads them back in that order, so both must use the same
 * naming.
 */
using Google.Apis.Drive.v2.Data;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public class GooglePropertyUtil
    {
        public static List<Property> CreateSplitProperties(string propertyName, string value)
        {
            var properties = new List<Property>();

            int idx = 2;
            // Each chunk is sized so that key length plus value length is at most 124; for the key
            // "abc" the first chunk holds 121 characters.
            var maxLength = 124 - propertyName.Length;

            // An empty value still yields one property, keyed by the plain name, with an empty
            // value.
            properties.Add(new Property()
            {
                Key = propertyName,
                Value = value.Substring(0, maxLength >= value.Length ? value.Length : maxLength),
                Visibility = "PRIVATE"
            });

            value = maxLength >= value.Length ? string.Empty : value.Substring(maxLength);

            while (!string.IsNullOrEmpty(value))
            {
                var currentPropertyName = propertyName + "_" + idx.ToString();

                // The suffix lengthens the key, so chunks shrink: "abc_2" leaves 119 characters,
                // and from "abc_10" on, 118.
                maxLength = 124 - currentPropertyName.Length;

                properties.Add(new Property()
                {
                    Key = currentPropertyName,
                    Value = value.Substring(0, maxLength >= value.Length ? value.Length : maxLength),
                    Visibility = "PRIVATE"
                });

                value = maxLength >= value.Length ? string.Empty : value.Substring(maxLength);
                idx++;
            }

            return properties;
        }

        public static string GetSplitPropertyValue(IList<Property> fProperties, Property property)
        {
            var newValue = property.Value;

            int idx = 2;
            var propName = property.Key + "_" + idx.ToString();

            var currentProperty = fProperties.FirstOrDefault(p => propName == p.Key);

            // Stops at the first missing suffix, so with key_2 and key_4 present but no key_3,
            // key_4 and later chunks are not read.
            while (currentProperty != null)
            {
                newValue += currentProperty.Value;

                idx++;

                propName = property.Key + "_" + idx.ToString();
                currentProperty = fProperties.FirstOrDefault(p => propName == p.Key);
            }

            return newValue;
        }
    }
}
