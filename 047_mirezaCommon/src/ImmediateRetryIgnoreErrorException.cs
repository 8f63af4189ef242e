/*
 * An exception whose given messages first pass through
 * ExceptionMessageBuilder.BuildExportException; the parameterless form keeps the default message.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Common
{
    [Serializable]
    public class ImmediateRetryIgnoreErrorException : Exception
    {
        public ImmediateRetryIgnoreErrorException() { }
        
        public ImmediateRetryIgnoreErrorException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }
        
        /// <summary>
        /// Takes the inner exception's message and chains to the two-argument constructor, which
        /// runs BuildExportException again on the text it has already built.
        /// </summary>
        public ImmediateRetryIgnoreErrorException(Exception innerException) : this(ExceptionMessageBuilder.BuildExportException(innerException.Message), innerException) { }
        
        public ImmediateRetryIgnoreErrorException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
        
        protected ImmediateRetryIgnoreErrorException(
        SerializationInfo info,
        StreamingContext context) : base(info, context) { }
   }
}
