/*
 * Pairs a user id with an error message. The parameterless constructor leaves both null, and the
 * other constructor sets both through the properties.
 */
namespace mireza.Migration.Core.EnvironmentScan
{
    public class ScanError
    {
        private string userId;
        private string message;

        public ScanError()
        {
        }

        public ScanError(string userId, string message)
        {
            UserId = userId;
            Message = message;
        }

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
