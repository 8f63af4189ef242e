/*
 * Serializable exception type for service communication failures; its three constructors pass the
 * message and the inner exception on to Exception.
 */
using System;

namespace PoweredBy.MigrationInterface
{
    [Serializable()]
    public class ServiceCommunicationException : Exception
    {
        public ServiceCommunicationException() : base() { }
        public ServiceCommunicationException(string message) : base(message) { }
        public ServiceCommunicationException(string message, System.Exception inner) : base(message, inner) { }
    }
}
