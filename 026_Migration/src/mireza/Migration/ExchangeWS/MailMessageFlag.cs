using System;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Mail message flags
    /// </summary>
    [Flags]
    public enum MailMessageFlag
    {
        /// <summary>
        /// Flag values can be combined; for example, Read | Unsent = 9.
        /// </summary>
        None = 0,
        Read = 1,
        Unsent = 8,
        Resend = 128
    }
}
