/*
 * Gives each thread its own Random, created lazily and seeded from the cryptographic generator, so
 * no Random instance is shared across threads.
 */
using System;
using System.Security.Cryptography;

namespace mireza.Common
{
    public static class SafeRandom
    {
        /// <summary>
        /// Marked thread-static, so each thread sees its own field starting as null; that is why
        /// creation happens lazily in Instance.
        /// </summary>
        [ThreadStatic]
        private static Random _instance;

        private static readonly RNGCryptoServiceProvider _seedGenerator =
            new RNGCryptoServiceProvider();

        public static int Next()
        {
            return Instance.Next();
        }

        public static int Next(int minValue, int maxValue)
        {
            return Instance.Next(minValue, maxValue);
        }

        /// <summary>
        /// Makes maxValue reachable: (1, 6) yields 1 to 6. With int.MaxValue the addition wraps to
        /// int.MinValue, and Random.Next then rejects the range.
        /// </summary>
        public static int NextInclusive(int minValue, int maxValue)
        {
            return Instance.Next(minValue, maxValue + 1);
        }

        public static int Next(int maxValue)
        {
            return Instance.Next(maxValue);
        }

        public static void NextBytes(byte[] buffer)
        {
            Instance.NextBytes(buffer);
        }

        public static double NextDouble()
        {
            return Instance.NextDouble();
        }

        public static Random Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Four random bytes give a full 32-bit seed for the new Random.
                    var buffer = new byte[4];
                    _seedGenerator.GetBytes(buffer);
                    _instance = new Random(BitConverter.ToInt32(buffer, 0));
                }
                return _instance;
            }
        }
    }
}
