/*
 * Exception whose message-taking constructors pass the message through
 * ExceptionMessageBuilder.BuildExportException before it reaches the base Exception. The
 * parameterless constructor keeps the default message, and the protected one rebuilds the
 * exception from serialized data.
 */
using System;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class CoreExportException : Exception
    {
        public CoreExportException()
        { }

        public CoreExportException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        { }

        public CoreExportException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        { }

        protected CoreExportException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
