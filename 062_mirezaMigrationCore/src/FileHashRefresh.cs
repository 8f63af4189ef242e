/*
 * Holds a file's size and hash string together.
 */
namespace mireza.Migration.Core
{
    public class FileHashRefresh
    {
        public long FileSize { get; set; }
        public string Hash { get; set; }
    }
}
