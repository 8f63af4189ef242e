/*
 * Holds one row of the old-format results.csv, an account name with an integer count, which the
 * old-format processor appends to OldCSVResults.
 */
namespace mireza.Migration.Google.Vault
{
    public class OldExportCSVResult
    {
        private string _account;
        private int _count;

        public OldExportCSVResult()
        {
            
        }

        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }
    }

}
