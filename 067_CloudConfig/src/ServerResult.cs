/*
 * Carries the outcome of one server call: a success flag, a message and a typed value.
 */
namespace CloudConfig
{
    public class ServerResult<T>
    {
        /// <summary>
        /// With no arguments, a result reports success with an empty message.
        /// </summary>
        public ServerResult(bool success = true, string message = "")
        {
            Success = success;
            Message = message;
        }

        public T Value { get; set; }

        public string Message { get; set; }
        public bool Success { get; set; }
        public override string ToString() => $"ServerResult: Success: {Success}; Message {Message};";
    }
}
