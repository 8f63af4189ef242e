/*
 * Exception for Google Vault export failures, with the usual constructor set: empty, message,
 * message plus inner exception, and the serialization constructor.
 */
using System;

namespace mireza.Migration.Google.Vault;

[Serializable]
public class GoogleVaultExportException : Exception
{
    public GoogleVaultExportException()
    {
    }

    public GoogleVaultExportException(string message)
        : base(message)
    {
    }

    public GoogleVaultExportException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected GoogleVaultExportException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }
}
