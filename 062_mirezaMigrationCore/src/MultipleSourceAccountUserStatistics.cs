/*
 * Statistics row for the multiple-source table, with UniqueId as its primary key and UserId
 * overridden onto its own backing field.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class MultipleSourceAccountUserStatistics : UserStatistics
    {
        private string _UniqueId;
        private string _UserId;

        [PrimaryKey(primaryKey: true)]
        public string UniqueId { get => _UniqueId; set => _UniqueId = value; }

        public override string UserId { get => _UserId; set => _UserId = value; }
    }
}
