/*
 * Exception type with only a parameterless constructor, carrying no message or data of its own.
 */
using System;

namespace mireza.Migration.Core.CustomExceptions
{
    public class SynchronizeException : Exception
    {
        public SynchronizeException()
        {
        }
    }
}
