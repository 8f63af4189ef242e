/*
 * Pairs an error reason with its message text.
 */
namespace PoweredBy.Web.RFC7807
{
    public class ErrorDetail
    {
        public ErrorDetail()
        {
        }

        public ErrorReason Reason { get; set; }

        public string Message { get; set; }
    }
}
