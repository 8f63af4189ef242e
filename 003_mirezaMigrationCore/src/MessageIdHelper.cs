using System.Text;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Message ID helpers
    /// </summary>
    public class MessageIdHelper
    {
        /// <summary>
        /// Generates an ID based on the header values and the number of headers
        /// </summary>
        public static string AutoGenerateId(Chilkat.Email message)
        {
            StringBuilder b = new StringBuilder();

            for (var i = 0; i < message.NumHeaderFields; i++)
            {
                b.Append(message.GetHeaderFieldValue(i));
            }

            // The ID depends on the order of the header values and on the header count. Two
            // messages with identical header values in the same order get the same ID.
            return string.Format("auto-{0}-{1}", StringUtil.MD5(b.ToString(), true), message.NumHeaderFields);

        }
    }
}
