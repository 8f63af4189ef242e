/*
 * A distinct file, keyed by Id through PrimaryKey, with its Size.
 */
using mireza.Common;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.File
{
    public class UniqueFileEntity
    {
        [PrimaryKey(true, false)]
        public string Id { get; set; }
        public long Size { get; set; }
    }
}
