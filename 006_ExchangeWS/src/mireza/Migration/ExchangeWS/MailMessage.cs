/*
 * Flag enums for mail message state; each value is a bit mask, so several can be combined with
 * bitwise OR.
 */
using Independentsoft.Exchange;
using NLog;
using System;

namespace mireza.Migration.ExchangeWS
{
    [Flags]
    public enum MailMessageFlag
    {
        None = 0,
        Read = 1,
        Unsent = 8,
        Resend = 128
    }

    [Flags]
    public enum MailMessageFlagStatus
    {
        None = 0,
        Complete = 1,
        Marked = 2
    }
}
