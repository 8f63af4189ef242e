using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace mireza.Migration.Core.Storage
{
    /// <summary>
    /// Ignore user id property
    /// </summary>
    public class IgnoreUserIdContractResolver : DefaultContractResolver
    {
        public IgnoreUserIdContractResolver()
        {
        }

        /// <summary>
        /// Creates a property and exclude UserId property
        /// </summary>
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Matches the serialized name, so a member renamed to "UserId" through an attribute is
            // dropped as well.
            if (property.PropertyName == "UserId")
                property.Ignored = true;

            return property;
        }
    }
}
