/*
 * Carries the id of a secondary node reported as dead, readable but set only at construction.
 */
using System;

namespace PoweredBy.MasterService
{
    public class SlaveDeadEventArgs : EventArgs
    {
        private string slaveId;

        public SlaveDeadEventArgs(string slaveId)
        {
            this.SlaveId = slaveId;
        }

        public string SlaveId { get { return this.slaveId; } private set { this.slaveId = value; } }
    }
}
