/*
 * Wraps an ErrorMessageEvent as event data for handlers of ErrorMessageRaised, storing the
 * instance exactly as it was passed.
 */
using MelveVia.Grpc.Common.Models.Events;
using System;
using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.MigrationInterface.Events
{
    public class ErrorMessageEventArgs : EventArgs
    {
        public ErrorMessageEventArgs(ErrorMessageEvent errorMessageEvent)
        {
            ErrorMessageEvent = errorMessageEvent;
        }
        
        public ErrorMessageEvent ErrorMessageEvent { get; }
    }
}
