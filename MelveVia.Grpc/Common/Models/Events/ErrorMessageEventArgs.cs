using System;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// An error that a secondary service reported.
    /// </summary>
    public class ErrorMessageEventArgs : EventArgs
    {
        public ErrorMessageEventArgs()
        {
        }

        public ErrorMessageEventArgs(ErrorMessageEvent message)
        {
            Message = message;
        }

        public ErrorMessageEvent Message { get; set; }
    }
}
