/*
 * A distinct folder keyed by Id; the aggregator counts these rows.
 */
using mireza.Common;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.File
{
    public class UniqueFolderEntity
    {
        [PrimaryKey(true,false)]
        public string Id { get; set; }
    }
}
