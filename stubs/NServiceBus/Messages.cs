// Stand-in for NServiceBus (version 5 API): message marker interfaces, handler contract and the
// physical message with its headers.
using System;
using System.Collections.Generic;

namespace NServiceBus
{
    /// <summary>Marks a class as a message the bus carries.</summary>
    public interface IMessage { }

    /// <summary>A message sent to one endpoint to have it do something.</summary>
    public interface ICommand : IMessage { }

    /// <summary>A message published to every subscriber.</summary>
    public interface IEvent : IMessage { }

    /// <summary>Handles messages of type T that reach this endpoint.</summary>
    public interface IHandleMessages<T>
    {
        void Handle(T message);
    }

    /// <summary>A message as it travels: id, headers and serialized body.</summary>
    public class TransportMessage
    {
        public TransportMessage()
            : this(Guid.NewGuid().ToString(), new Dictionary<string, string>())
        {
        }

        public TransportMessage(string existingId, Dictionary<string, string> existingHeaders)
        {
            Id = existingId;
            Headers = existingHeaders ?? new Dictionary<string, string>();
        }

        public string Id { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }

        public byte[] Body { get; set; }
    }
}
