/*
 * Defines an exception type for import-thread failures that carries only a message and an optional
 * inner exception, as the base Exception does.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace mireza.Migration.Core
{
    [Serializable]
    public class ImportThreadException : Exception
    {
        public ImportThreadException()
        {
        }

        public ImportThreadException(string message)
            : base(message)
        {
        }

        public ImportThreadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// This constructor rebuilds a [Serializable] exception from SerializationInfo and defers
        /// entirely to the base class.
        /// </summary>
        protected ImportThreadException([NotNull] SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
