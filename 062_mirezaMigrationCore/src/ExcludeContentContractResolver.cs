/*
 * Json.NET contract resolver that keeps certain content properties out of serialized output. It
 * lets DefaultContractResolver build each property, then sets ShouldSerialize to always return
 * false for the body and MIME properties of the concrete mail message type, XmlContent of
 * ItemAttachment, and BinaryData and TaggedProperty of InternalNote.
 */
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace mireza.Migration.Core
{
    public class ExcludeContentContractResolver : DefaultContractResolver
    {
        #region Constructors

        public ExcludeContentContractResolver()
        { }
        #endregion Constructors

        protected override JsonProperty CreateProperty(MemberInfo member,
             MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            // Matching uses the exact declaring type, so a property inherited from another type
            // keeps its normal serialization even if its name matches.
            if (property.DeclaringType == MailMessageFactory.GetConcreteType())
            {
                switch (property.PropertyName)
                {
                    case "BodyStream":
                    case "MimeBody":
                    case "MimeContent":
                        {
                            property.ShouldSerialize = a => false;
                            return property;
                        }
                }
            }
            else if (property.DeclaringType == typeof(ItemAttachment))
            {
                switch (property.PropertyName)
                {
                    case "XmlContent":
                        {
                            property.ShouldSerialize = a => false;
                            return property;
                        }
                }
            }
            else if (property.DeclaringType == typeof(InternalNote))
            {
                switch (property.PropertyName)
                {
                    case "BinaryData":
                    case "TaggedProperty":
                        {
                            property.ShouldSerialize = a => false;
                        }
                        break;
                }
            }

            // Properties of other types, or with other names, come back unchanged from the base
            // resolver.
            return property;
        }
    }
}
