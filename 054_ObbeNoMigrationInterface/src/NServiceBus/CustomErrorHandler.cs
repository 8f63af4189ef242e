/*
 * Handles messages the bus gives up on. Both failure callbacks build an ErrorMessageEvent from the
 * exception, the enclosed message type header and the message body read as text, then publish it
 * through IEventsPublisher. The publisher is resolved from Container on first use and then kept,
 * so Container has to be set before the first failure. Any exception raised while doing this is
 * logged and swallowed, so the callbacks themselves do not throw.
 */
using MelveVia.Grpc.Common.Models.Events;
using System;
using System.IO;
using Autofac;
using NLog;
using NServiceBus;
using NServiceBus.Faults;
using NServiceBus.Unicast.Messages;
using PoweredBy.MigrationInterface.Events;
using PoweredBy.MigrationInterface.Models;


namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class CustomErrorHandler : IManageMessageFailures
    {
        private IContainer container;
        private static readonly Logger logger = LogManager.GetLogger("NServiceBus.ErrorHandler");
        /// <summary>
        /// Header holding the enclosed message type names, copied into the event's TypeMessage.
        /// </summary>
        public const string MESSAGE_TYPE_HEADER_KEY = "NServiceBus.EnclosedMessageTypes";
        public const string MESSAGE_ORIGINATING_ENDPOINT = "NServiceBus.OriginatingEndpoint";

        IEventsPublisher _eventsPublisher;

        public IContainer Container
        {
            get
            {
                return container;
            }

            set
            {
                container = value;
            }
        }

        IEventsPublisher EventsPublisher
        {
            get
            {
                return _eventsPublisher;
            }
            set
            {
                _eventsPublisher = value;
            }
        }
        public void SerializationFailedForMessage(TransportMessage message, Exception e)
        {
            SerializationFailedForMessageWrapper(message, e);
        }

        /// <summary>
        /// Processing failures take the same path as serialization failures, so both publish the
        /// same kind of event.
        /// </summary>
        public void ProcessingAlwaysFailsForMessage(TransportMessage message, Exception e)
        {
            SerializationFailedForMessageWrapper(message, e);
        }

        public void Init(Address address)
        {
        }

        private void SerializationFailedForMessageWrapper(TransportMessage message, Exception e)
        {
            try
            {
                var evtErrorMessage = new ErrorMessageEvent()
                {
                    ExceptionStackTrace = e.StackTrace,
                    ExceptionMessage = e.Message,
                    ExceptionType = e.GetType().AssemblyQualifiedName
                };
                // The body is read only inside this check, so a message with null headers is
                // reported without its type or body.
                if (message.Headers != null)
                {
                    if (message.Headers.ContainsKey(MESSAGE_TYPE_HEADER_KEY))
                    {
                        evtErrorMessage.TypeMessage = message.Headers[MESSAGE_TYPE_HEADER_KEY];
                    }
                    if (message.Body != null)
                    {
                        // Decodes the raw bytes as text with StreamReader's default UTF-8
                        // encoding, so a JSON body becomes its readable JSON string.
                        using (
                            StreamReader sr = new StreamReader(new MemoryStream(message.Body))
                        )
                        {
                            evtErrorMessage.SerializedMessage = sr.ReadToEnd();
                        }
                    }
                }
                if(EventsPublisher == null)
                {
                    EventsPublisher = Container.Resolve<IEventsPublisher>();
                }
                EventsPublisher.PublishErrorMessage(evtErrorMessage);
                
            }
            catch (Exception ex)
            {
                // Anything thrown above, including a failed resolve or publish, ends up only in
                // this log entry.
                logger.Error($"Exception Wrapper in failure callback: {ex}");
            }
        }

   
    }
}
