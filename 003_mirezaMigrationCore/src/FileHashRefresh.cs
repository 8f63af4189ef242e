/*
 * Pairs a file size with a hash string as plain settable properties; no hash format or size range
 * is enforced here.
 */
namespace mireza.Migration.Core
{
    public class FileHashRefresh
    {
        private long _filesize;
        private string _hash;

        public FileHashRefresh()
        { }

        public long FileSize
        {
            get { return _filesize; }
            set { _filesize = value; }
        }

        public string Hash
        {
            get { return _hash; }
            set { _hash = value; }
        }
    }
}
