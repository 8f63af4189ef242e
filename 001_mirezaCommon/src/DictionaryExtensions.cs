using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using mireza.Common;

namespace mireza.Common
{
    public static class DictionaryExtensions
    {
        public static Dictionary<string, object> AsDictionaryPersistableOnly(this object obj)
        {
            return obj.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(s => !s.CustomAttributes.Any() || s.CustomAttributes.Any(t => t.AttributeType != typeof(NotPersistableAttribute)))
                .ToDictionary(s => s.Name, s => s.GetValue(obj, null));
        }

        /// <summary>
        /// Includes every public instance property; each getter is invoked, so an exception thrown
        /// by a getter propagates.
        /// </summary>
        public static Dictionary<string, object> AsDictionary(this object obj)
        {
            return (from s in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance) let value = s.GetValue(obj, null) select new { s.Name, value }).ToDictionary(s => s.Name, s => s.value);
        }
    }
}
