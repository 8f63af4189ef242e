using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace mireza.Migration.Box
{
    /// <summary>
    /// Helpers for building Box requests.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The JSON names of T's properties, comma separated, as the "fields" query parameter takes
        /// them; so a reply carries every field that T reads.
        /// </summary>
        public static string GetFieldsNameValue<T>()
        {
            return string.Join(",", ObjectExtensions.JsonKeysOf(typeof(T)));
        }
    }
}
