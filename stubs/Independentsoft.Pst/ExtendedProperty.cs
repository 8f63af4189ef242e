// Stand-in for Independentsoft Pst (ExtendedProperty and its tags): a named or numbered MAPI
// property of an item, its value kept as the raw bytes and read in the form the tag's type says.
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Independentsoft.Pst
{
    public enum PropertyType
    {
        I2, I4, R4, R8, Currency, Time, Bool, Object, I8, String, Unicode, Binary, MV_Unicode
    }

    /// <summary>Identifies a property: its property set (Guid bytes) and type.</summary>
    public abstract class PropertyTag
    {
        public byte[] Guid { get; set; }
        public PropertyType Type { get; set; }
    }

    public class ExtendedPropertyName : PropertyTag
    {
        public string Name { get; set; }

        public override string ToString() => Name;
    }

    public class ExtendedPropertyId : PropertyTag
    {
        public int Id { get; set; }

        public override string ToString() => "0x" + Id.ToString("X4");
    }

    public class ExtendedProperty
    {
        public PropertyTag Tag { get; set; }

        /// <summary>The raw value (little-endian numbers, FILETIME times, UTF-16 or 8-bit strings).</summary>
        public byte[] Value { get; set; }

        [JsonIgnore]
        internal Encoding Encoding { get; set; } = Encoding.UTF8;

        public short GetShortValue() => BitConverter.ToInt16(Bytes(2), 0);
        public int GetIntegerValue() => BitConverter.ToInt32(Bytes(4), 0);
        public float GetFloatValue() => BitConverter.ToSingle(Bytes(4), 0);
        public double GetDoubleValue() => BitConverter.ToDouble(Bytes(8), 0);
        public long GetLongValue() => BitConverter.ToInt64(Bytes(8), 0);
        public bool GetBooleanValue() => Value != null && Value.Any(b => b != 0);

        /// <summary>A FILETIME value as UTC; DateTime.MinValue when there is none.</summary>
        public DateTime GetDateTimeValue()
        {
            var fileTime = GetLongValue();
            return fileTime <= 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(fileTime);
        }

        /// <summary>The value as text: strings decoded, binary values in Base64.</summary>
        public string GetStringValue()
        {
            if (Value == null) return null;
            switch (Tag?.Type)
            {
                case PropertyType.Unicode:
                    return Encoding.Unicode.GetString(Value).TrimEnd('\0');
                case PropertyType.MV_Unicode:
                    return string.Join(";", Encoding.Unicode.GetString(Value).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries));
                case PropertyType.String:
                    return Encoding.GetString(Value).TrimEnd('\0');
                default:
                    return Convert.ToBase64String(Value);
            }
        }

        private byte[] Bytes(int size)
        {
            var bytes = new byte[size];
            if (Value != null) Array.Copy(Value, bytes, Math.Min(size, Value.Length));
            return bytes;
        }
    }
}
