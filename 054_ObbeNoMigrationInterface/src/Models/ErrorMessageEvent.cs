using NServiceBus;

namespace PoweredBy.MigrationInterface.Models
{
    /// <summary>
    /// Bus event describing a failed message: its type, serialized body and exception details as
    /// strings.
    /// </summary>
    public class ErrorMessageEvent:IEvent
    {
        public ErrorMessageEvent()
        {
            
        }
        public string TypeMessage { get; set; }
        public string SerializedMessage { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionStackTrace { get; set; }
    }
}
