/*
 * Two exception types that carry only a message, one for a bad character and one for a bad length.
 */
using System;

namespace mireza.Common
{
    public class BadCharacterException : Exception
    {
        public BadCharacterException(string msg) : base(msg)
        { }
    }

    public class BadLengthException : Exception
    {
        public BadLengthException(string msg) : base(msg)
        { }
    }
}
