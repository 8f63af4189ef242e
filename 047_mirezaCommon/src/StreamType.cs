using System;

namespace mireza.Common
{
    /// <summary>
    /// The Rfc822 variant stores the message as raw MIME.
    /// </summary>
    public enum StreamType
    {
        Memory,
        EncryptedFile,
        Rfc822EncryptedFile
    }
}
