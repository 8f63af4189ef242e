/*
 * Event arguments carrying one settable SlaveId string, which is null until a handler's sender
 * sets it.
 */
using System;

namespace PoweredBy.MasterService
{
    public class SlaveSessionChangedEventArgs : EventArgs
    {
        public SlaveSessionChangedEventArgs()
        {
        }

        private string slaveId;

        public string SlaveId
        {
            get { return slaveId; }
            set { slaveId = value; }
        }
    }
}
