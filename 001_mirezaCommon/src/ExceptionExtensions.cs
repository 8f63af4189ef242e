/*
 * Turns an exception into one message: an aggregate is flattened and the messages of its inner
 * exceptions are joined, and any other exception gives its own Message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace mireza.Common
{
    public static class ExceptionExtensions
    {
        public static string GetMessage(this Exception ex)
        {
            if (ex is AggregateException aggregateException)
            {
                aggregateException = aggregateException.Flatten();

                if (aggregateException.InnerExceptions == null)
                    return ex.Message;

                var sb = new StringBuilder();
                var separator = "";

                foreach (var exception in aggregateException.InnerExceptions)
                {
                    sb.Append(separator);

                    var innerMessage = exception.Message;
                    // The separator after each message depends on how it ends, so "Disk full." and
                    // "Disk full" both lead into the next message as "Disk full. Next", and
                    // nothing follows the last message.
                    separator = innerMessage.EndsWith(".") ? " " : ". ";
                    sb.Append(innerMessage);
                }

                return sb.ToString();
            }

            return ex.Message;
        }
    }
}
