/*
 * Declares a sealed GraphServiceBase subclass that passes its configuration and init arguments
 * straight to the base constructor, and an exception type with the three usual constructors.
 */
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.O365Group;
using System;

internal sealed class ServiceTokenInitializer : GraphServiceBase
{
    public ServiceTokenInitializer(Configuration configuration, GraphServiceInitArgs factory) : base(configuration, factory)
    {
    }
}

internal sealed class AutodiscoverException : Exception
{
    public AutodiscoverException()
    {
    }

    public AutodiscoverException(string message) : base(message)
    {
    }

    /// <summary>
    /// Keeps the causing exception as InnerException.
    /// </summary>
    public AutodiscoverException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
