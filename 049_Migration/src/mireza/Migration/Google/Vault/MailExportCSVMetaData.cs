/*
 * Holds one row of the export's _metadata.csv: a message id and its label text, which the
 * new-format processor turns into cache entries keyed by the bracketed id.
 */
namespace mireza.Migration.Google.Vault
{
    public class MailExportCSVMetaData
    {
        private string _rfc822MessageId;
        private string _labels;

        public MailExportCSVMetaData()
        {
            
        }

        public string Rfc822MessageId
        {
            get { return _rfc822MessageId; }
            set { _rfc822MessageId = value; }
        }

        public string Labels
        {
            get { return _labels; }
            set { _labels = value; }

        }
    }
}
