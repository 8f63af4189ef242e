/*
 * Helpers for MSMQ queues. One opens a machine's transactional dead-letter queue with the message
 * properties that must be read. Another decodes the key/value headers that a message carries as
 * XML in its extension bytes. A third reads a message body stream into a string, and the last
 * purges a queue on the local machine.
 */
using System;
using System.Collections.Generic;
using System.Messaging;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace PoweredBy.Domain.Utils
{
    public class HeaderInfo
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }


    public static class QueueHelper
    {
        /// <summary>
        /// Direct format name of a machine's transactional dead-letter queue; {0} is filled with
        /// the machine name.
        /// </summary>
        public const string TRANSACTIONAL_DEAD_LETTER_QUEUE_ADDRESS = "FormatName:DIRECT=OS:{0}\\SYSTEM$;DEADXACT";

        /// <summary>
        /// Gets transactional Dead Letter queue for the given machine, or the current machine if none is given.
        /// </summary>
        /// <returns>Queue information</returns>
        public static MessageQueue GetTransactionalDeadLetterQueue(string machineName = null)
        {
            // A null or empty name falls back to the local machine.
            if (string.IsNullOrEmpty(machineName))
            {
                machineName = Environment.MachineName;
            }
            // The read filter switches on body, extension, correlation and other properties, so
            // messages received from this queue have them loaded.
            return new MessageQueue(string.Format(QueueHelper.TRANSACTIONAL_DEAD_LETTER_QUEUE_ADDRESS,
               machineName))
            {
                MessageReadPropertyFilter = new MessagePropertyFilter
                {
                    Body = true,
                    TimeToBeReceived = true,
                    Recoverable = true,
                    Id = true,
                    ResponseQueue = true,
                    CorrelationId = true,
                    Extension = true,
                    AppSpecific=true,
                    LookupId =true
                }
            };
        }

        /// <summary>
        /// extract headers from message
        /// </summary>
        public static List<HeaderInfo> ExtractHeaders(Message message)
        {
            // The extension bytes are decoded as UTF-8 and read as an XML list of HeaderInfo;
            // bytes that are not such XML make Deserialize throw.
            XmlSerializer serializer = new XmlSerializer(typeof(List<HeaderInfo>));
            using (StringReader reader = new StringReader(Encoding.UTF8.GetString(message.Extension)))
            {
                return (List<HeaderInfo>)serializer.Deserialize(reader);
            }
        }

        public static string GetSerializedStringFromStream(Stream messageStream)
        {
            // A null stream yields an empty string rather than an exception.
            string serializedStringFromMessage = string.Empty;
            if (messageStream != null)
            {
                // Disposing the reader also disposes the given stream, so callers cannot use it
                // afterwards.
                using (var reader = new StreamReader(messageStream))
                    serializedStringFromMessage = reader.ReadToEnd();
            }
            return serializedStringFromMessage;
        }

        public static void PurgeLocalQueue(string queueName)
        {
            // The "." prefix addresses the queue on the local machine; Purge removes every message
            // in it.
            MessageQueue queue = new MessageQueue(string.Format(".\\{0}", queueName));
            queue.Purge();
        }
    }
}
