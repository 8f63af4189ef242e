/*
 * Exception whose message-taking constructors pass the message through
 * ExceptionMessageBuilder.BuildImportException before it reaches the base Exception. The
 * parameterless constructor keeps the default message, and the protected one rebuilds the
 * exception from serialized data.
 */
using System;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class CoreImportException : Exception
    {
        public CoreImportException()
        { }

        public CoreImportException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        { }

        public CoreImportException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
        { }

        protected CoreImportException(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
