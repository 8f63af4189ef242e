/*
 * Holds one row of the new-format results.csv, a per-account summary with a status and success,
 * message-error and chat-error counts. The new-format processor parses these rows and appends them
 * to NewCSVResults. The counts are int, so the CSV must supply whole numbers for them.
 */
namespace mireza.Migration.Google.Vault
{
    public class NewExportCSVResult
    {
        private string _email;
        private string _accountStatus;
        private int _successCount;
        private int _messageErrorCount;
        private int _chatErrorCount;

        public NewExportCSVResult()
        {
            
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }

        }

        public string AccountStatus
        {
            get { return _accountStatus; }
            set { _accountStatus = value; }
        }

        public int SuccessCount
        {
            get { return _successCount; }
            set { _successCount = value; }
        }

        public int MessageErrorCount
        {
            get { return _messageErrorCount; }
            set { _messageErrorCount = value; }
        }

        public int ChatErrorCount
        {
            get { return _chatErrorCount; }
            set { _chatErrorCount = value; }
        }
    }
}
