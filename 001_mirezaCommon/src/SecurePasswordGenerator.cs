/*
 * Builds random passwords from an alphabet with a cryptographic generator and redraws whole
 * strings until a regular expression accepts one. The default rules use 66 letters, digits and
 * symbols. They require at least 8 characters, with a digit, a lowercase and an uppercase letter.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Common
{
    public class SecurePasswordGenerator
    {
        private readonly RNGCryptoServiceProvider _gen = new RNGCryptoServiceProvider();

        //These are the default, so that if the parameterless constructor is used, they will be used.
        readonly string _validationPattern;
        readonly string _allowedCharacters;

        public SecurePasswordGenerator()
        {
            _validationPattern = "^.*(?=.{8,})(?=.*\\d)(?=.*[a-z])(?=.*[A-Z]).*$";
            _allowedCharacters = "abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ!$#%";
        }

        /// <summary>
        /// The pattern must be satisfiable by strings over this alphabet at the lengths requested.
        /// </summary>
        public SecurePasswordGenerator(string allowedCharacters, string validationPattern)
        {
            _validationPattern = validationPattern;
            _allowedCharacters = allowedCharacters;
        }

        [DebuggerStepThrough]
        public string Generate(int length)
        {
            // Loops until a match, so the length must allow one: under the default pattern, a
            // length below 8 never ends the loop.
            var re = new Regex(_validationPattern);
            //the below while loop will stop the moment there is a match.
            string strRet;
            do {
                strRet = GenerateString(length);
            } while (!re.IsMatch(strRet));

            return strRet;
        }

        [DebuggerStepThrough]
        private string GenerateString(int length)
        {
            var chars = new char[length];
            FillRandomChars(_allowedCharacters, length, chars, 0);
            return new string(chars);
        }

        [DebuggerStepThrough]
        private void FillRandomChars(string alphabet, int charCount, char[] charArray, int startingCharArrayIndex)
        {
            int idxCharArray;
            uint alphabetCount;
            const int MAX_BYTES_PER_USAGE = sizeof(UInt64);
            int bytesPerUsage;
            byte[] bytes;

            alphabetCount = (uint)alphabet.Length;

            bytesPerUsage = MAX_BYTES_PER_USAGE;
            //Intentionally allocating and freeing each time to allow for large strings, and not keep memory consumed.
            bytes = new byte[charCount * bytesPerUsage];
            _gen.GetBytes(bytes);

            var byteIdx = 0;
            for (idxCharArray = 0; idxCharArray < charCount; idxCharArray++) {

                // Each character consumes 8 random bytes read as one 64-bit number; length 10
                // draws 80 bytes.
                ulong randomValue = BitConverter.ToUInt64(bytes, byteIdx);
                byteIdx += bytesPerUsage;

                // Reduced modulo the alphabet size: 1000 % 66 = 10 picks 'k' from the default
                // alphabet. An empty alphabet makes this throw DivideByZeroException.
                int alphabetIdx = (int)(randomValue % alphabetCount);
                charArray[startingCharArrayIndex + idxCharArray] = alphabet[alphabetIdx];
            }
        }
    }
}
