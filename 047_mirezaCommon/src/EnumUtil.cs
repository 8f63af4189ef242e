using System.ComponentModel;
using System.Reflection;

namespace mireza.Common
{
    /// <summary>
    /// Helpers for enum types.
    /// </summary>
    public static partial class EnumUtil
    {
        /// <summary>
        /// The value an enum type names in its [DefaultValue] attribute (a number or a member
        /// name), else its zero value. A default that is no member of the enum throws
        /// InvalidEnumDefaultValueException. A nullable enum type gives null.
        /// </summary>
        public static object GetDefaultValue(Type enumType)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException(nameof(enumType));
            }

            if (Nullable.GetUnderlyingType(enumType) != null)
            {
                return null;
            }

            if (!enumType.IsEnum)
            {
                throw new ArgumentException($"{enumType.FullName} is not an enum type.", nameof(enumType));
            }

            var attribute = enumType.GetCustomAttribute<DefaultValueAttribute>();
            if (attribute?.Value == null)
            {
                return Enum.ToObject(enumType, 0);
            }

            var value = attribute.Value is string name
                ? Enum.Parse(enumType, name, true)
                : Enum.ToObject(enumType, attribute.Value);
            if (!Enum.IsDefined(enumType, value))
            {
                throw new InvalidEnumDefaultValueException($"The default value {attribute.Value} of {enumType.FullName} is none of its members.");
            }

            return value;
        }
    }

    /// <summary>
    /// Random text of chosen character kinds.
    /// </summary>
    public static class StringRandomizer
    {
        private const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Lower = "abcdefghijklmnopqrstuvwxyz";
        private const string Digits = "0123456789";
        private const string Special = "!#$%&*+-=?@^_~";

        /// <summary>
        /// length characters drawn (cryptographically random) from the kinds asked for; asking for
        /// none draws from letters and digits.
        /// </summary>
        public static string GetRandomString(bool upperCase, bool lowerCase, bool digits, bool special, int length)
        {
            var alphabet = (upperCase ? Upper : string.Empty) + (lowerCase ? Lower : string.Empty)
                           + (digits ? Digits : string.Empty) + (special ? Special : string.Empty);
            if (alphabet.Length == 0)
            {
                alphabet = Upper + Lower + Digits;
            }

            var result = new char[Math.Max(0, length)];
            var buffer = new byte[4];
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                for (var i = 0; i < result.Length; i++)
                {
                    random.GetBytes(buffer);
                    result[i] = alphabet[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)alphabet.Length)];
                }
            }

            return new string(result);
        }
    }
}
