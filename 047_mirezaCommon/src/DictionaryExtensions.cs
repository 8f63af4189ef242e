/*
 * Extension methods that turn any object's public instance properties into a name-to-value
 * dictionary, either for all properties or only those without NotPersistableAttribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace mireza.Common
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Keeps properties whose declared attribute data contains no NotPersistableAttribute, then
        /// reads each value by reflection. Calling it on null throws, since GetType is called on
        /// obj.
        /// </summary>
        public static Dictionary<string, object> AsDictionaryPersistableOnly(this object obj)
        {
            var returnValue = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                                          .Where(i => i.CustomAttributes.Any() == false ||
                                                                      i.CustomAttributes.All(s => s.AttributeType != typeof(NotPersistableAttribute)))
                                                          .ToDictionary(i => i.Name,
                                                                        i => i.GetValue(obj, null));
            return returnValue;
        }

        /// <summary>
        /// A null object gives an empty dictionary instead of throwing; otherwise every public
        /// instance property is included, whatever its attributes.
        /// </summary>
        public static Dictionary<string, object> AsDictionary(this object obj)
        {
            if (obj == null)
                return new Dictionary<string, object>();

            var returnValue = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).ToDictionary(i => i.Name, i => i.GetValue(obj, null));
            return returnValue;
        }
    }
}
