/*
 * Exception that DIProvider.ResolveType throws when a type cannot be mapped to a registered
 * implementation. The message-taking constructors pass the message through
 * ExceptionMessageBuilder.BuildImportException. The parameterless constructor keeps the default
 * message, and the protected one restores the exception from serialized data.
 */
using System;
using mireza.Common.Exceptions;

namespace mireza.Common.DI
{
    [Serializable]
    public class UnknownDiTypeException : Exception
    {
        public UnknownDiTypeException()
        { }

        public UnknownDiTypeException(string message)
            : base(ExceptionMessageBuilder.BuildImportException(message))
        { }

        public UnknownDiTypeException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
        { }

        protected UnknownDiTypeException(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
