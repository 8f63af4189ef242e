using System;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Mail message flag status
    /// </summary>
    [Flags]
    public enum MailMessageFlagStatus
    {
        /// <summary>
        /// Flag values can be combined; Complete | Marked = 3.
        /// </summary>
        None = 0,
        Complete = 1,
        Marked = 2
    }
}
