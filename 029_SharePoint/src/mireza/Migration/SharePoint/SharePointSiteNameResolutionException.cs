/*
 * Exception type whose message-taking constructors pass the text through
 * ExceptionMessageBuilder.BuildImportException before storing it, while the parameterless
 * constructor keeps the default message.
 */
using System;
using System.Runtime.Serialization;
using mireza.Common.Exceptions;

namespace mireza.Migration.SharePoint
{
    [Serializable]
    public class SharePointSiteNameResolutionException : Exception
    {
        public SharePointSiteNameResolutionException()
        {
        }

        public SharePointSiteNameResolutionException(string message) : base(ExceptionMessageBuilder.BuildImportException(message))
        {
        }

        public SharePointSiteNameResolutionException(string message, Exception inner) : base(ExceptionMessageBuilder.BuildImportException(message), inner)
        {
        }

        /// <summary>
        /// Serialization constructor, used by the Serializable attribute to rebuild the exception
        /// from stored data.
        /// </summary>
        protected SharePointSiteNameResolutionException(
        SerializationInfo info,
        StreamingContext context) : base(info, context)
        {
        }
    }
}
