using System;

namespace PoweredBy.Web.Utils
{
    /// <summary>
    /// A centralised logging connection could not be loaded, is of another connection type or could
    /// not be changed (RemoteConnectionsController).
    /// </summary>
    [Serializable]
    public class CentralisedLoggingException : Exception
    {
        public CentralisedLoggingException(string message) : base(message)
        {
        }

        public CentralisedLoggingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
