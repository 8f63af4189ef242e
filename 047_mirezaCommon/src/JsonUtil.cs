/*
 * Newtonsoft.Json helpers: a converter that writes DebugLevel as its name text, a typed
 * deserialize call, and a contract resolver that limits output to members declared on one type.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace mireza.Common
{
    public class JsonTraceLevelConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof (DebugLevel) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            DebugLevel debugLevel;
            // A failed parse leaves DebugLevel at its default of zero; numeric text such as 2 is
            // also accepted.
            Enum.TryParse(reader.Value.ToString(), out debugLevel);
            
            return debugLevel;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }

    public class JsonUtil
    {

        /// <summary>
        /// The instance only tells Newtonsoft the target type; it is not filled in, and a new
        /// object is returned.
        /// </summary>
        public static T JsonDeserialize<T>(string jsonResponse, T instance)
        {

            T obj = JsonConvert.DeserializeAnonymousType(jsonResponse, instance);
            return obj;
        }

        public class TypedContractResolver<T> : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member,
                MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // Only members declared directly on T are written, so when T is a derived class
                // its inherited members are skipped.
                property.ShouldSerialize = i => property.DeclaringType == typeof(T);
                return property;
            }
        }

    }

}
