using System.Reflection;
using mireza.Common;

namespace PoweredBy.Web.Utils
{
    /// <summary>
    /// String helpers of the project pages.
    /// </summary>
    public static class WebStringExtensions
    {
        /// <summary>
        /// Decrypts settings stored encrypted per instance (StringUtil.DeStr with the instance id).
        /// </summary>
        public static string DeStr(this string cipherText, string key)
        {
            return StringUtil.DeStr(cipherText, key);
        }

        /// <summary>
        /// The text with its first letter in upper case ("portal" gives "Portal").
        /// </summary>
        public static string LowerFirstLetterToUpper(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }
    }

    /// <summary>
    /// The product that runs the portal, as its messages name it: the product name of the portal's
    /// assembly (its file name when it has none).
    /// </summary>
    public static class Provider
    {
        public static string ProductTypeShortName
        {
            get
            {
                var assembly = typeof(Provider).Assembly;
                var product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
                return string.IsNullOrWhiteSpace(product) ? assembly.GetName().Name : product;
            }
        }
    }
}
