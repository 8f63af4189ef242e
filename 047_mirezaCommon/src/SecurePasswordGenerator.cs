/*
 * Builds passwords from an allowed character set with cryptographic random bytes, regenerating
 * whole passwords until one matches the validation pattern.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace mireza.Common
{
    public class SecurePasswordGenerator
    {
        private readonly string _allowedCharacterList;
        private readonly string _validationRegex;
        private readonly RNGCryptoServiceProvider _rng = new RNGCryptoServiceProvider();

        public SecurePasswordGenerator()
        {
            // Requires at least eight characters with a digit, a lowercase and an uppercase
            // letter. With this pattern, Generate with a length below 8 never finds a match and
            // keeps looping.
            _validationRegex = @"^.*(?=.{8,})(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).*$";
            _allowedCharacterList = @"abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ!$#%";
        }

        public SecurePasswordGenerator(string allowedCharacters, string validationPattern)
        {
            _validationRegex = validationPattern;
            _allowedCharacterList = allowedCharacters;
        }

        [DebuggerStepThrough]
        public string Generate(int length)
        {
            var r = new Regex(_validationRegex);
            string password;

            // Each attempt is a fresh password, so the number of attempts depends on how often the
            // pattern matches.
            do
            {
                password = GeneratePassword(length);
            } while (!r.IsMatch(password));

            return password;
        }

        [DebuggerStepThrough]
        private string GeneratePassword(int length)
        {
            var output = new char[length];
            GeneratePassword(_allowedCharacterList, length, output, 0);
            return new string(output);
        }

        [DebuggerStepThrough]
        private void GeneratePassword(string allowedCharacters, int length, char[] output, int offset)
        {
            int index;
            var characterCount = (uint)allowedCharacters.Length;
            const int bytesPerCharacter = 8;
            // Eight random bytes per character are read as a UInt64 and reduced modulo the set
            // size. With the 66-character default set, a value of 200 selects index 2.
            var randomBytes = new byte[length * bytesPerCharacter];
            _rng.GetBytes(randomBytes);
            var position = 0;
            for (index = 0; index < length; index++)
            {
                var value = BitConverter.ToUInt64(randomBytes, position);
                position += bytesPerCharacter;
                var characterIndex = (int)(value % characterCount);
                output[offset + index] = allowedCharacters[characterIndex];
            }
        }
    }
}
