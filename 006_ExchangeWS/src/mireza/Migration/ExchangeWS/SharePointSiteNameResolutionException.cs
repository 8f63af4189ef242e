/*
 * Exception type with the three conventional constructors: no arguments, a message, or a message
 * with an inner cause.
 */
using System;

namespace mireza.Migration.ExchangeWS
{
    public class SharePointSiteNameResolutionException : Exception
    {
        public SharePointSiteNameResolutionException()
        {
        }

        public SharePointSiteNameResolutionException(string message) : base(message)
        {
        }

        public SharePointSiteNameResolutionException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
