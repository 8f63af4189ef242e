/*
 * Cloneable record of one running migration item: its id, the SlaveId it runs on, and its UTC
 * start and last-update times.
 */
using System;

namespace PoweredBy.MigrationInterface.Models
{
    public class MigrationItemInfo : ICloneable
    {
        private string _itemId;
        private DateTime _updatedTime;
        private string _slaveId;
        private DateTime _startTime;

        /// <summary>
        /// Both times are stamped with DateTime.UtcNow, matching the UTC arithmetic in
        /// AvalabilityNodeState; they come from two separate reads, so they may differ by a tick.
        /// </summary>
        public MigrationItemInfo(string slaveId, string itemId)
        {
            this.ItemId = itemId;
            this.SlaveId = slaveId;
            this.UpdatedTime = DateTime.UtcNow;
            this.StartTime = DateTime.UtcNow;
        }

        public string ItemId
        {
            get { return _itemId; }
            set { _itemId = value; }
        }

        public DateTime UpdatedTime
        {
            get { return _updatedTime; }
            set { _updatedTime = value; }
        }

        public string SlaveId
        {
            get { return _slaveId; }
            set { _slaveId = value; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /// <summary>
        /// Copies the times after construction, because the constructor alone would stamp them with
        /// the current time.
        /// </summary>
        public object Clone()
        {
            return new MigrationItemInfo(this.SlaveId, this.ItemId) { UpdatedTime = UpdatedTime, StartTime = StartTime };
        }
    }
}
