/*
 * Turns an exception into one message for the user. For an aggregate exception, it flattens the
 * tree and joins the messages of the inner exceptions in order. Any other exception yields its own
 * Message.
 */
using System;
using System.Text;

namespace mireza.Common
{
    /// <summary>
    /// common exception extensions
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Flattens exception tree into FirstMessage.
        /// </summary>
        /// <param name="ex">Eception to flatten</param>
        /// <returns>First message found in the exception and all inner aggregate exceptions</returns>
        public static string GetMessage(this Exception ex)
        {
            var aggregateException = ex as AggregateException;
            if (aggregateException != null)
            {
                // Flatten lifts the inner exceptions of nested aggregates into one list, so each
                // leaf failure adds its own message.
                aggregateException = aggregateException.Flatten();
                if (aggregateException.InnerExceptions == null)
                {
                    return ex.Message;
                }
                else
                {
                    #region rewording for better user experience with multiple errors
                    var retString = new StringBuilder();
                    // Starts empty, so nothing comes before the first message. Each separator is
                    // appended ahead of the next part, so none follows the last one.
                    var termChar = string.Empty;
                    foreach (var inner in aggregateException.InnerExceptions)
                    {
                        retString.Append(termChar);
                        var part = inner.Message;
                        // The separator placed before the next message depends on whether this
                        // message ends with a particular suffix.
                        termChar = (part.EndsWith(StringDecoder.GetString(-1446238206))) ? StringDecoder.GetString(-1446238189) : StringDecoder.GetString(-1446238198);
                        retString.Append(part);
                    }
                    return retString.ToString();
                    #endregion
                }
            }
            return ex.Message;
        }
    }
}
