/*
 * Converts string lists and name/value pairs to and from an XML document built around ListHolder,
 * and arbitrary objects to and from MessagePack bytes. Name/value pairs are flattened to
 * "name|value" strings and then go through the same list serializer, so both pair methods build on
 * SerializeList and DeserializeList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using MessagePack;
using MessagePack.Resolvers;
using NLog;

namespace mireza.Common
{
    public static class ConfigurationHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger("ConfigurationHelper");

        public static List<string> DeserializeList(string str)
        {
            // Any failure, such as malformed XML or a wrong root element, is logged along with the
            // input and returns an empty list instead of throwing.
            try
            {
                var lser = new XmlSerializer(typeof(ListHolder));
                var reader = new StringReader(str);
                return ((ListHolder)lser.Deserialize(reader)).Items;
            }
            catch
            {
                Log.Error("Unable to deserialize list: " + str);
                return new List<string>();
            }
        }

        public static List<int> DeserializeListInt(string str)
        {
            try
            {
                var lser = new XmlSerializer(typeof(ListHolder));
                var reader = new StringReader(str);
                var holder = ((ListHolder)lser.Deserialize(reader));
                var i = 0;
                // Where and Select run lazily one element at a time, so the value TryParse writes
                // into i is read by Select for that same element. Items that do not parse are
                // dropped, so "1","x","3" gives 1, 3.
                return holder.Items.Where(i1 => int.TryParse(i1, out i)).Select(i1 => i).ToList();
            }
            catch
            {
                Log.Error("Unable to deserialize list: " + str);
                return new List<int>();
            }

        }

        public static string SerializeList<T>(List<T> list)
        {
            // Each element is stored as its ToString() text, so the XML carries no type
            // information.
            var id = new ListHolder { Items = list.ConvertAll(i => i.ToString()) };
            var lser = new XmlSerializer(typeof(ListHolder));
            var sb = new StringBuilder();
            using var writer = new StringWriter(sb);
            lser.Serialize(writer, id);
            return sb.ToString();
        }

        public static object DeserializeFromBytes(byte[] ba)
        {
            // The Typeless format records type names in the bytes, and reading them back uses
            // MessagePack's UntrustedData security options.
            var options = MessagePackSerializer.Typeless.DefaultOptions
                .WithSecurity(MessagePackSecurity.UntrustedData);
            return MessagePackSerializer.Typeless.Deserialize(ba, options);
        }

        public static byte[] SerializeAsBytes(object obj)
        {
            return MessagePackSerializer.Typeless.Serialize(obj);
        }

        public static List<NameValueStringPair> DeserializeNameValuePairs(string str)
        {
            var list = DeserializeList(str);
            var newList = new List<NameValueStringPair>();
            foreach (var item in list)
            {
                // Splitting into at most two parts cuts only at the first '|', so "a|b|c" becomes
                // Name "a" and Value "b|c".
                var tokens = item.Split(new[] { '|' }, 2);
                newList.Add(new NameValueStringPair { Name = tokens[0], Value = tokens[1] });
            }
            return newList;
        }

        public static string SerializeNameValuePairs(List<NameValueStringPair> pairs)
        {
            var list = new List<string>();
            foreach (var item in pairs)
            {
                list.Add(item.Name + "|" + item.Value);
            }
            return SerializeList(list);
        }
    }
}
