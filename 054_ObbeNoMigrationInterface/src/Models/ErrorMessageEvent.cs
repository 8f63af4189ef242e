
/*
 * Holds a message's type name and serialized text, together with an exception's type, message and
 * stack trace, all as plain settable strings.
 */
namespace MelveVia.Grpc.Common.Models.Events
{
    public class ErrorMessageEvent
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
