using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Serialization;

namespace mireza.Migration.Core
{
    /// <summary>
    /// a contract resolver that leaves attachment content out of serialization
    /// </summary>
    internal sealed class ExtendedPropertiesResolver : DefaultContractResolver
    {
        /// <summary>
        /// constructor
        /// </summary>
        public ExtendedPropertiesResolver()
        {
        }

        /// <summary>
        /// json override that hides the content of item attachments
        /// </summary>
        /// <param name="member"></param>
        /// <param name="memberSerialization"></param>
        /// <returns></returns>
        protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            // Property names are matched as the base resolver produced them, so a rename or a
            // naming strategy would change "Content".
            Newtonsoft.Json.Serialization.JsonProperty property = base.CreateProperty(member, memberSerialization);

            // Only Content declared directly on ItemAttachment is hidden; a same-named property
            // declared on a derived type still serializes.
            if (property.DeclaringType == typeof(ItemAttachment) && property.PropertyName == "Content")
            {
                // The property stays in the contract but is never written, keeping attachment
                // bodies out of the JSON output.
                property.ShouldSerialize = (m) => { return false; };
            }
            return property;
        }
    }
}
