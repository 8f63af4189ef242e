/*
 * Outcome of an operation: a success flag and an optional message.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    [Serializable]
    public class Status
    {
        public Status() { }

        /// <summary>
        /// With both defaults the result is a failure with no message.
        /// </summary>
        public Status(bool success = false, string message = null)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; set; }
        
        public string Message { get; set; }
    }
}
